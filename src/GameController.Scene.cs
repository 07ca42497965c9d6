using System;
using System.Collections.Generic;
using System.Linq;
using SellaZo.Models.DB;
using UnityEngine;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

/// <summary>
/// More of the game controller: what customers, characters, furniture and props ask of it.
/// </summary>
public partial class GameController
{
    public SlotPanelViewModel SlotPanel { get; set; }
    public CharacterInfoView CurrentCharacterInfoView { get; set; }
    public Occasions AssistMode { get; set; }
    // The share of a sale that a customer adds as a tip while the tips booster runs (0.1 = 10%).
    public float TipsBoostPercent = 0.1f;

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

    /// <summary>
    /// One rewarded video of today's allowance is used up; the allowance does not go below 0.
    /// </summary>
    public void ReduceGlobalVideoLimitToday()
    {
        if (UserDataService.GlobalVideoLimitToday > 0)
            UserDataService.GlobalVideoLimitToday--;
    }

    // Debug overlays that the cheat menu shows and hides.
    public GameObject FPSGraph;
    public GameObject HeaderUI;
    public GameObject SceneUI;

    private float _lastActionTime;
    private readonly List<IMvxViewModel> _clubPanels = new List<IMvxViewModel>();

    public float IdleSeconds
    {
        get { return Time.realtimeSinceStartup - _lastActionTime; }
    }

    public void ResetIdleTimer()
    {
        _lastActionTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Loads the current boutique: its wallpapers, floor tiles, furniture and staff, once the
    /// boutique shown before has taken out its furniture (with their views and registers) and
    /// characters.
    /// </summary>
    public void LoadWholeShop()
    {
        ShopLoading = true;
        if (CurrentShop != null)
            Unload(CurrentShop);
        foreach (var furniture in FurnitureService.FurnitureList.ToArray())
        {
            FurnitureService.FurnitureList.Remove(furniture);
            FurnitureService.RemoveFromRegisterList(furniture);
        }
        FurnitureService.ResetCurrentFurnitureTypeCountDict();
        CharacterService.RemoveAllCharacters();
        CurrentShop = LoadShop(CurrentBoutiqueId, CurrentBoutiqueLevel, false);
        WallpaperService.Init(CurrentBoutiqueId);
        FloorTileService.Init(CurrentBoutiqueId);
        FloorTileService.PreloadTiles(loaded => { });
        FurnitureService.AddFurnituresByBoutiqueId(CurrentBoutiqueId);
        CharacterService.LoadStaffByBoutiqueId(CurrentBoutiqueId);
        ShopLoading = false;
    }

    /// <summary>
    /// Run after the services' upgrade steps; the controller keeps no saved data of its own to upgrade.
    /// </summary>
    public void OnUpgrade()
    {
    }

    /// <summary>
    /// After a level up, the bundles of the reached level download a moment later.
    /// </summary>
    public void DelayedTriggerLevelBundleDownload()
    {
        Delay(1f, () => OmgBundleUpdateService.DownloadLevelBundleLevelUp(UserDataService.UserData.UserLevel));
    }

    public void TryWaitAndShowInterstitalAds()
    {
        if (!AdMobManager.Instance.IsInterstitialReady)
            Log("Interstitial not ready: " + AdMobManager.Instance.InterstitialId);
    }

    public void SetSnapCamera(bool on)
    {
        IsLockedCamera = on;
    }

    /// <summary>
    /// The pop-ups below show when the item is hidden and the player has not unlocked it; they
    /// return whether a pop-up showed.
    /// </summary>
    private bool ShowPopupWhenHidden(bool isHiddenAndLocked, string name)
    {
        if (!isHiddenAndLocked)
            return false;
        MainMenuViewModel.ShowAlert(AlertFactory.CreateSpecialItemLockedAlert(name));
        return true;
    }

    public bool ShowPopupWhenItemIsHidden(Product product, bool fromShortcut = false)
    {
        return product != null && ShowPopupWhenHidden(product.IsHidden && !UserDataService.HasUserUnlockItem(product), product.Name);
    }

    public bool ShowPopupWhenLockItemLocked(YouCustomization youCustomization, bool fromShortcut = false)
    {
        return youCustomization != null && ShowPopupWhenHidden(youCustomization.IsHidden && !UserDataService.HasUserUnlockItem(youCustomization), youCustomization.Name);
    }

    public void ShowPopupWhenNoItemInVIP()
    {
        MainMenuViewModel.ShowAlert(AlertFactory.CreateVIP0Alert());
    }

    public bool ShowPopupWhenFurnitureIsHidden(Furniture furniture, bool fromShortcut = false)
    {
        return furniture != null && ShowPopupWhenHidden(furniture.IsHidden && !UserDataService.HasUserUnlockItem(furniture), furniture.DisplayName);
    }

    public bool ShowPopupWhenWallpaperIsHidden(Wallpaper wallpaper, bool fromShortcut = false)
    {
        return wallpaper != null && ShowPopupWhenHidden(wallpaper.IsHidden && !UserDataService.HasUserUnlockItem(wallpaper), wallpaper.DisplayName);
    }

    public bool ShowPopupWhenFloorTileIsHidden(FloorTile floorTile, bool fromShortcut = false)
    {
        return floorTile != null && ShowPopupWhenHidden(floorTile.IsHidden && !UserDataService.HasUserUnlockItem(floorTile), floorTile.DisplayName);
    }

    public void RegisterClubPanel(IMvxViewModel panel)
    {
        _clubPanels.Add(panel);
    }

    public void UnregisterClubPanel(IMvxViewModel panel)
    {
        _clubPanels.Remove(panel);
    }

    /// <summary>
    /// Closes the club panels that are open, the last opened first; unless forced, only that one.
    /// Returns whether a panel was closed.
    /// </summary>
    public bool CloseClubPanels(bool forceCloseAll = false)
    {
        var closed = false;
        while (_clubPanels.Count > 0)
        {
            var panel = _clubPanels[_clubPanels.Count - 1];
            _clubPanels.RemoveAt(_clubPanels.Count - 1);
            Mvx.Resolve<IMvxViewDispatcher>().ChangePresentation(new MvxClosePresentationHint(panel));
            closed = true;
            if (!forceCloseAll)
                break;
        }
        return closed;
    }

    public void ToggleFPSGraph()
    {
        if (FPSGraph != null)
            FPSGraph.SetActive(!FPSGraph.activeSelf);
    }

    public void TogglHeaderUI()
    {
        if (HeaderUI != null)
            HeaderUI.SetActive(!HeaderUI.activeSelf);
    }

    public void ToggleSceneUI()
    {
        if (SceneUI != null)
            SceneUI.SetActive(!SceneUI.activeSelf);
    }

    public void ToggleShopperAssist()
    {
        CharacterService.CheatAssistEnabled = !CharacterService.CheatAssistEnabled;
    }

    public void ToggleIconChange()
    {
        CharacterService.CheckIconEnabled = !CharacterService.CheckIconEnabled;
    }

    public void ToggleSpecificIconChange(int occasionId)
    {
        CheatOccasionId = CheatOccasionId == 0 ? occasionId : 0;
    }

    private Occasions GetOccasionByIcon(string iconName)
    {
        foreach (var occasion in UserDataService.OccasionList)
        {
            if (occasion.Thumbnail == iconName)
                return occasion;
        }
        return null;
    }

    public string GetOccasionName(string iconName)
    {
        var occasion = GetOccasionByIcon(iconName);
        return occasion != null ? occasion.OccasionName : string.Empty;
    }

    /// <summary>
    /// The occasion's icon colour, given as six hex digits (RRGGBB); white when unknown.
    /// </summary>
    public Color GetOccasionBgColor(string iconName)
    {
        var occasion = GetOccasionByIcon(iconName);
        if (occasion == null || string.IsNullOrEmpty(occasion.IconRGB) || occasion.IconRGB.Length != 6)
            return Color.white;
        int rgb = Convert.ToInt32(occasion.IconRGB, 16);
        return new Color32((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 255);
    }

    public GameObject CurrentShop { get; private set; }

    /// <summary>
    /// Instantiates a boutique's prefab at a level from its asset bundle; a preview shows only the
    /// expand area. Null when the bundle has no prefab.
    /// </summary>
    public GameObject LoadShop(int boutiqueId, int boutiqueLevel, bool preview)
    {
        string folderName = string.Format("Shop{0:00}", boutiqueId);
        var assetBundleName = string.Format("Project/AssetBundles/Shop{0:00}/Shop{0:00}_L{1:00}", boutiqueId, boutiqueLevel);
        var prefabLoader = EvdaFen.Loader.PrefabLoader.GetOrCreate(folderName, assetBundleName);
        var en = prefabLoader.Load(true);
        while (en.MoveNext()) { }
        if (prefabLoader.Prefab == null)
            return null;
        var shop = Instantiate(prefabLoader.Prefab) as GameObject;
        var shopController = shop.GetComponent<ShopController>();
        if (preview && shopController != null)
            shopController.EnablePreviewShop();
        return shop;
    }

    public void Unload(GameObject shop)
    {
        Destroy(shop);
    }

    public void EnableShopWalls()
    {
        SetShopWallsActive(true);
    }

    public void DisableShopWalls()
    {
        SetShopWallsActive(false);
    }

    private void SetShopWallsActive(bool active)
    {
        var shopController = CurrentShop != null ? CurrentShop.GetComponent<ShopController>() : null;
        if (shopController != null && shopController.WallContainer != null)
            shopController.WallContainer.SetActive(active);
    }

    public void SetCameraToIniaialYaw()
    {
        var camera = EvdaFen.Simulation.CameraController.Instance;
        camera.IdealYaw = camera.InitialYaw;
    }

    // The ask-for-advice panel of the scene, which the main menu view binds.
    public AskForAdviceView AskForAdviceViewObject;

    /// <summary>
    /// Reads the player's advanced settings; a setting never saved keeps its current value.
    /// </summary>
    public void GetAdvancedSettings()
    {
        ConfirmCoinSpend = UserConfigService.Instance.GetBool(UserConfigKey.ConfirmCoinSpend, ConfirmCoinSpend);
        ConfirmGemSpend = UserConfigService.Instance.GetBool(UserConfigKey.ConfirmGemSpend, ConfirmGemSpend);
        NoFurnitureToSellNotify = UserConfigService.Instance.GetBool(UserConfigKey.NoFurnitureToSellNotify, NoFurnitureToSellNotify);
        RemoveFurnitureWithStock = UserConfigService.Instance.GetBool(UserConfigKey.RemoveFurnitureWithStock, RemoveFurnitureWithStock);
    }

    public void ShowUnlockOccasionPopup(Occasions occasion, Action closed)
    {
        MainMenuViewModel.ShowUnlockPopup(occasion.OccasionName, occasion.Thumbnail, null, false, true, closed);
    }
}
