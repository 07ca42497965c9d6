using System;
using System.Collections.Generic;
using EvdaFen;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;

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
    public CloseUpCameraService CloseUpCameraService { get; private set; }
    public SettingService SettingService { get; private set; }
    public OmgGooglePlayGameServices OmgGooglePlayGameServices { get; private set; }

    public void Init(UserDataService userDataService)
    {
        UserDataService = userDataService;
        QuestService = new QuestService(userDataService);
        FurnitureService = new FurnitureService(userDataService);
        CharacterService = new CharacterService(userDataService, AssetSolvavoService);
        if (ContestService == null)
            ContestService = new ContestService(userDataService);
        ContestRequirementService = new ContestRequirementService(userDataService, this);
        MysteryService = new MysteryService(userDataService);
        SpecialDealService = new SpecialDealService(userDataService, QuestService);
        WallpaperService = new WallpaperService(userDataService);
        CloseUpCameraService = new CloseUpCameraService(userDataService, AssetSolvavoService);
        SettingService = new SettingService(userDataService);
        OmgGooglePlayGameServices = new OmgGooglePlayGameServices(userDataService, QuestService);
        Inited = true;
    }

    public SlotPanelViewModel SlotPanel { get; set; }
    public CharacterInfoView CurrentCharacterInfoView { get; set; }
    public static bool UsePhysics;
    public Occasions AssistMode { get; set; }
    public string FakeServerTime { get; set; }
    // The share of a sale that a customer adds as a tip while the tips booster runs (0.1 = 10%).
    public float TipsBoostPercent = 0.1f;

    /// <summary>
    /// The boutique the player is in.
    /// </summary>
    public Boutique CurrentBoutique
    {
        get { return UserDataService.GetBoutique(CurrentBoutiqueId); }
    }

    public int CurrentBoutiqueLevel
    {
        get { return UserDataService.GetUserBoutiqueByBoutiqueId(CurrentBoutiqueId).BoutiqueLevel; }
    }

    public bool IsMysteryLocked
    {
        get { return !MysteryFeature || UserDataService.UserData.UserLevel < MysteryUnlockLevel; }
    }

    public bool IsDailySpecialLocked
    {
        get { return !DailySpecialFeature || UserDataService.UserData.UserLevel < DailySpecialUnlockLevel; }
    }

    public float GetTipBoostPercenatage()
    {
        return TipsBoostPercent;
    }

    /// <summary>
    /// Spawns one customer, picked at random among those unlocked at the player's level, while the
    /// boutique has room for one more character.
    /// </summary>
    public void AddCustomer()
    {
        if (!CharacterService.CanSpawnCustomer())
            return;
        var customers = new List<Character>();
        foreach (Character c in UserDataService.CharacterList)
        {
            if (UserDataService.UserData.UserLevel >= c.SpawnLevel && (c.CharacterType == "customer" || c.CharacterType == "unique customer"))
                customers.Add(c);
        }
        if (customers.Count > 0)
            CharacterService.AddCustomer(customers[UnityEngine.Random.Range(0, customers.Count)]);
    }

    public void RegisterCharacterView(CharacterView characterView)
    {
        CharacterService.RegisterCharacterView(characterView);
    }

    public void UnregisterCharacterView(CharacterView characterView)
    {
        CharacterService.UnregisterCharacterView(characterView);
    }

    public void RegisterFurnitureView(FurnitureView furnitureView)
    {
        FurnitureService.RegisterFurnitureView(furnitureView);
    }

    public void UnregisterFurnitureView(FurnitureView furnitureView)
    {
        FurnitureService.UnregisterFurnitureView(furnitureView);
    }

    /// <summary>
    /// Spends the amount when the player has it and answers true; otherwise spends nothing and
    /// answers false.
    /// </summary>
    public void SpendCurrency(CurrencyType currencyType, int amount, Action<bool> callback, TransactionPlace place = TransactionPlace.NONE, bool confirm = false)
    {
        bool canSpend = currencyType == CurrencyType.CURRENCY_GEM ? UserDataService.CanSpendGem(amount)
            : currencyType == CurrencyType.CURRENCY_TICKET ? UserDataService.UserData.UserTicket >= amount
            : UserDataService.CanSpendCoin(amount);
        if (canSpend)
        {
            if (currencyType == CurrencyType.CURRENCY_GEM)
                UserDataService.SpendGem(amount, place);
            else if (currencyType == CurrencyType.CURRENCY_TICKET)
                UserDataService.SpendTicket(amount, place);
            else
                UserDataService.SpendCoin(amount, place);
        }
        if (callback != null)
            callback(canSpend);
    }

    /// <summary>
    /// An animation prop (a hanger, a bag...) by its resource name, or null when there is none.
    /// </summary>
    public Transform SpawnAnimationProps(string propsName)
    {
        var prefab = Resources.Load<GameObject>(propsName);
        return prefab == null ? null : Instantiate(prefab).transform;
    }

    public void DespawnAnimationProps(Transform props)
    {
        Destroy(props.gameObject);
    }

    /// <summary>
    /// A product held as a prop, from the resource path inside its props bundle.
    /// </summary>
    public Transform SpawnPropsProduct(string propsBundleName, string propsResourcePath)
    {
        var prefab = Resources.Load<GameObject>(propsBundleName + "/" + propsResourcePath);
        return (prefab == null ? new GameObject(propsResourcePath) : Instantiate(prefab)).transform;
    }

    public void DespawnPropsProduct(Transform props)
    {
        Destroy(props.gameObject);
    }

    public FloorTileService FloorTileService { get; set; }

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

    /// <summary>
    /// One rewarded video of today's allowance is used up; the allowance does not go below 0.
    /// </summary>
    public void ReduceGlobalVideoLimitToday()
    {
        if (UserDataService.GlobalVideoLimitToday > 0)
            UserDataService.GlobalVideoLimitToday--;
    }
}
