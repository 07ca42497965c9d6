using System;
using EvdaFen;
using SellaZo.Services;

/// <summary>
/// The game controller's services. The start screen hands over the user data, the bundle update
/// service and the contest service; Init makes the others on the user data, in the order they
/// need each other, and then the controller counts as initialised. The main menu and the status
/// bar register themselves.
/// </summary>
public partial class GameController
{
    public AssetSolvavoService AssetSolvavoService;
    public OrthographicCameraSetup OrthographicCameraSetup;
    public TileController TileController;

    public UserDataService UserDataService { get; set; }
    public OmgBundleUpdateService OmgBundleUpdateService { get; set; }
    public ContestService ContestService { get; set; }
    public MainMenuViewModel MainMenuViewModel { get; set; }
    public StatusBarViewModel StatusBarViewModel { get; set; }

    public QuestService QuestService { get; private set; }
    public FurnitureService FurnitureService { get; private set; }
    public CharacterService CharacterService { get; private set; }
    public MysteryService MysteryService { get; private set; }
    public SpecialDealService SpecialDealService { get; private set; }
    public ContestRequirementService ContestRequirementService { get; private set; }
    public WallpaperService WallpaperService { get; private set; }
    public FloorTileService FloorTileService { get; private set; }
    public CloseUpCameraService CloseUpCameraService { get; private set; }
    public SettingService SettingService { get; private set; }
    public OmgGooglePlayGameServices OmgGooglePlayGameServices { get; private set; }

    public void Init(UserDataService userDataService)
    {
        UserDataService = userDataService;
        QuestService = new QuestService(userDataService);
        // Quests are reported to the scene's analytics as they are added and completed, from the first one on.
        if (OmgGoogleAnalyticsService.Instance != null)
        {
            QuestService.OnQuestAdded += OmgGoogleAnalyticsService.Instance.OnQuestAdded;
            QuestService.OnQuestCompleted += OmgGoogleAnalyticsService.Instance.OnQuestCompleted;
        }
        FurnitureService = new FurnitureService(userDataService);
        CharacterService = new CharacterService(userDataService, AssetSolvavoService);
        if (ContestService == null)
            ContestService = new ContestService(userDataService);
        ContestRequirementService = new ContestRequirementService(userDataService, this);
        MysteryService = new MysteryService(userDataService);
        SpecialDealService = new SpecialDealService(userDataService, QuestService);
        WallpaperService = new WallpaperService(userDataService);
        FloorTileService = new FloorTileService(userDataService, TileController);
        CloseUpCameraService = new CloseUpCameraService(userDataService, AssetSolvavoService);
        SettingService = new SettingService(userDataService);
        OmgGooglePlayGameServices = new OmgGooglePlayGameServices(userDataService, QuestService);
        QuestService.Preload();
        Inited = true;
    }

    /// <summary>
    /// Spends the amount when the player has it and answers true; with checkOnly it only checks
    /// and confirms, and the caller spends. Gems and coins are first confirmed in a popup when the
    /// player's settings ask so; a refused popup answers false. Without enough of the currency the
    /// store opens on it and the answer is false.
    /// </summary>
    public void SpendCurrency(CurrencyType currencyType, int amount, Action<bool> callback, TransactionPlace tp = TransactionPlace.NONE, bool checkOnly = false)
    {
        bool canSpend;
        switch (currencyType)
        {
            case CurrencyType.CURRENCY_GEM: canSpend = UserDataService.CanSpendGem(amount); break;
            case CurrencyType.CURRENCY_KEY: canSpend = UserDataService.CanSpendKey(amount); break;
            case CurrencyType.CURRENCY_TICKET: canSpend = UserDataService.CanSpendTicket(amount); break;
            default: canSpend = UserDataService.CanSpendCoin(amount); break;
        }
        if (!canSpend)
        {
            ShowIapPanel(currencyType, amount);
            if (callback != null)
                callback(false);
            return;
        }

        Action spend = () =>
        {
            if (!checkOnly)
            switch (currencyType)
            {
#pragma warning disable 618
                case CurrencyType.CURRENCY_GEM: UserDataService.SpendGem(amount, tp); break;
                case CurrencyType.CURRENCY_KEY: UserDataService.SpendKey(amount); break;
                case CurrencyType.CURRENCY_TICKET: UserDataService.SpendTicket(amount, tp); break;
                default: UserDataService.SpendCoin(amount, tp); break;
#pragma warning restore 618
            }
            if (callback != null)
                callback(true);
        };
        bool confirmGem = currencyType == CurrencyType.CURRENCY_GEM && ConfirmGemSpend;
        bool confirmCoin = currencyType == CurrencyType.CURRENCY_COIN && ConfirmCoinSpend;
        if (confirmGem || confirmCoin)
            MainMenuViewModel.ShowAlert(confirmGem ? AlertFactory.CreateConfirmGemSpendAlert() : AlertFactory.CreateConfirmCoinSpendAlert(), spend, () =>
            {
                if (callback != null)
                    callback(false);
            });
        else
            spend();
    }

    public void ShowIapPanel(CurrencyType currencyType, int requiredAmount, Action closed = null)
    {
        MainMenuViewModel.ShowIapPanel(currencyType, requiredAmount, closed);
    }

    public void ShowRequirementNotMetPanel()
    {
        MainMenuViewModel.ShowRequirementNotMetPopup();
    }

    public void ShowContestIndicatorPanel()
    {
        MainMenuViewModel.ShowContestIndicatorPopup();
    }

    public void ShowBuyCapacityPopup(int furnitureTypeId, Action closed)
    {
        MainMenuViewModel.ShowBuyCapacityPopup(furnitureTypeId, closed);
    }

    /// <summary>
    /// The unlock popup for a dress-up item; a product can be ordered, anything else worn.
    /// </summary>
    public void ShowUnlockDressupItemPopup(IDressupObject dressupObject, Action closed)
    {
        MainMenuViewModel.ShowUnlockPopup(dressupObject.GetName(), dressupObject.GetThumbnail(), null, dressupObject.IsProduct(), !dressupObject.IsProduct(), closed);
    }

    public void ShowUnlockOccasionPopup(IDressupObject dressupObject, Action closed)
    {
        MainMenuViewModel.ShowUnlockPopup(dressupObject.GetName(), dressupObject.GetThumbnail(), null, false, true, closed);
    }

    public void ShowUnlockDecorPopup(IDecorationElement decoration, Action closed)
    {
        MainMenuViewModel.ShowUnlockPopup(decoration.Name, decoration.Thumbnail, string.Empty, false, false, closed);
    }

    public SellaZo.Models.DB.Boutique CurrentBoutique
    {
        get { return UserDataService.GetBoutique(CurrentBoutiqueId); }
    }

    public int CurrentBoutiqueLevel
    {
        get { return UserDataService.GetUserBoutiqueByBoutiqueId(CurrentBoutiqueId).BoutiqueLevel; }
    }

    public bool IsMysteryLocked
    {
        get { return UserDataService.UserData.UserLevel < MysteryUnlockLevel; }
    }

    public bool IsDailySpecialLocked
    {
        get { return UserDataService.UserData.UserLevel < DailySpecialUnlockLevel; }
    }

    public bool HasUnlockedProfile
    {
        get { return UserDataService.UserData.UserLevel >= ProfileUnlockLevel; }
    }

    public bool IsExpandBoutiqueLocked
    {
        get { return !ExpandBoutiqueFeature; }
    }

    /// <summary>
    /// True for a level the player has reached whose content bundle is not downloaded yet.
    /// </summary>
    public bool IsLevelReachedButBundleNotReady(int level)
    {
        return UserDataService.UserData.UserLevel >= level && !OmgBundleUpdateService.IsLevelBundleDownloaded(level);
    }

    public void ShowBundleDownloadingAlert()
    {
        MainMenuViewModel.ShowAlert(AlertFactory.CreateContentDownloadingAlert(OmgBundleUpdateService.CurrentBundleLevel(), EvdaFen.Net.NetworkStatus.HaveNetwork));
    }

    public bool IsOrthographicCameraRunning
    {
        get { return OrthographicCameraSetup != null && OrthographicCameraSetup.gameObject.activeSelf; }
    }

    public void TurnOnOrthographicCamera()
    {
        OrthographicCameraSetup.gameObject.SetActive(true);
    }

    public void TurnOffOrthographicCamera()
    {
        OrthographicCameraSetup.gameObject.SetActive(false);
    }
}
