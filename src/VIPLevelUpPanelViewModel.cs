/*
 * Shows one VIP level-up at a time. The constructor moves the status bar's cached level one step
 * toward the user's VIP level, loads that level's config and builds the bonus rows from it.
 * Dispose then opens a new panel of the same type while the cached level still trails the real
 * one. GameController.Instance.IsVipLevelupShowing stays true across the whole chain. It is
 * cleared, and the order close-up asset restored, only once the cached level has caught up.
 */
using System;
using System.Collections.ObjectModel;
using SellaZo.Models.DB;

public class VIPLevelUpPanelViewModel : BaseViewModel
{
    public VIPLevelConfig VIP_LevelConfig { get; private set; }
    private ObservableCollection<VipLevelUpElementViewModel> _VIPBonusList;
    public ObservableCollection<VipLevelUpElementViewModel> VIPBonusList
    {
        get { return _VIPBonusList; }
        set
        {
            _VIPBonusList = value;
            RaisePropertyChanged(() => VIPBonusList);
        }
    }

    private string _levelUpMessage;
    public string LevelUpMessage
    {
        get { return _levelUpMessage; }
        set
        {
            _levelUpMessage = value;
            RaisePropertyChanged(() => LevelUpMessage);
        }
    }

    private string _VIPLevelTexturePath;
    public string VIPLevelTexturePath
    {
        get { return _VIPLevelTexturePath; }
        set
        {
            _VIPLevelTexturePath = value;
            RaisePropertyChanged(() => VIPLevelTexturePath);
        }
    }

    public VIPLevelUpPanelViewModel(UserDataService userDataService)
    {
        // This is set before anything else and cleared only in Dispose at the end of the chain, so
        // it covers the whole run of level-up panels rather than a single one.
        GameController.Instance.IsVipLevelupShowing = true;
        GameController.Instance.MainMenuViewModel.OrderViewModel.HideCloseUpAsset();
        UserDataService = userDataService;
        // The level advances at most one step per panel. Example: with cached level 2 and user
        // level 4, this panel shows level 3, and its Dispose opens another panel that moves to 4.
        // If the cached level already equals the user's level, nothing is added and the panel
        // shows that level.
        if(GameController.Instance.StatusBarViewModel.CachedUserLevel < UserDataService.UserData.UserVIP_Level)
            GameController.Instance.StatusBarViewModel.CachedUserLevel ++;
        VIP_LevelConfig = UserDataService.GetVIPLevelConfig(GameController.Instance.StatusBarViewModel.CachedUserLevel);
        // The title is the literal prefix followed by the level number, so level 3 gives VIP3.
        LevelUpMessage = "VIP" + VIP_LevelConfig.VipLevel;
        UpdateBonusPage(VIP_LevelConfig);
        GameController.Instance.SoundService.PlaySoundEffect("LevelUp", false);
    }

    /// <summary>
    /// Each bonus field adds a row only when it is above zero, in the fixed order below. Row names
    /// come from general config keyed by bonus type. Values show as a percent, or as '+N extra' for
    /// keys and gacha picks. Example: FasterOrderTime 10 adds a row whose value is '10%'.
    /// </summary>
    private void UpdateBonusPage(VIPLevelConfig config)
    {
        VIPLevelTexturePath = config.BGPath;

        var unlocked = false;
        var vipBonusList = new ObservableCollection<VipLevelUpElementViewModel>();
        // A positive reward count puts a bundle row first, named by BundleName and with an empty
        // value.
        var rewardCount = UserDataService.GetVIPRewardCount(config);
        if (rewardCount > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel(config.BundleName,
                $"{String.Empty}", unlocked));
        }

        if (config.FasterOrderTime > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel(
                UserDataService.GetGeneralConfigValue(GeneralConfigType.VIP_MSG_FasterOrderTime),
                $"{config.FasterOrderTime.ToString()}%", unlocked));
        }

        if (config.IAPCurrencyBought > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel(
                UserDataService.GetGeneralConfigValue(GeneralConfigType.VIP_MSG_IAP_CurrencyBought),
                $"{config.IAPCurrencyBought.ToString()}%", unlocked));
        }

        if (config.CleanupBonus > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel(
                UserDataService.GetGeneralConfigValue(GeneralConfigType.VIP_MSG_CleanupBonus),
                $"{config.CleanupBonus.ToString()}%", unlocked));
        }

        if (config.DesignPrice > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel(
                UserDataService.GetGeneralConfigValue(GeneralConfigType.VIP_MSG_DesignPrice),
                $"{config.DesignPrice.ToString()}%", unlocked));
        }

        if (config.RackTableCapacityPrices > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel(
                UserDataService.GetGeneralConfigValue(GeneralConfigType.VIP_MSG_RackTableCapacityPrices),
                $"{config.RackTableCapacityPrices.ToString()}%", unlocked));
        }

        if (config.LookItemPrices > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel(
                UserDataService.GetGeneralConfigValue(GeneralConfigType.VIP_MSG_LookItemPrices),
                $"{config.LookItemPrices.ToString()}%", unlocked));
        }

        if (config.SoldBonus > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel(
                UserDataService.GetGeneralConfigValue(GeneralConfigType.VIP_MSG_SoldBonus),
                $"{config.SoldBonus.ToString()}%", unlocked));
        }

        if (config.QuestReward_XP > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel(
                UserDataService.GetGeneralConfigValue(GeneralConfigType.VIP_MSG_QuestReward_XP),
                $"{config.QuestReward_XP.ToString()}%", unlocked));
        }

        if (config.TileWallPrices > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel(
                UserDataService.GetGeneralConfigValue(GeneralConfigType.VIP_MSG_TileWallPrices),
                $"{config.TileWallPrices.ToString()}%", unlocked));
        }

        if (config.FurniturePrices > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel(
                UserDataService.GetGeneralConfigValue(GeneralConfigType.VIP_MSG_FurniturePrices),
                $"{config.FurniturePrices.ToString()}%", unlocked));
        }

        if (config.UserExtraMaxKeys > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel(
                UserDataService.GetGeneralConfigValue(GeneralConfigType.VIP_MSG_UserExtraMaxKeys),
                $"+{config.UserExtraMaxKeys.ToString()} extra", unlocked));
        }

        if (config.ExtraGachaPick > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel(
                UserDataService.GetGeneralConfigValue(GeneralConfigType.VIP_MSG_ExtraGacha),
                $"+{config.ExtraGachaPick.ToString()} extra", unlocked));
        }

        if (config.FasterAssist > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel(
                UserDataService.GetGeneralConfigValue(GeneralConfigType.VIP_MSG_FasterAssist),
                 $"{config.FasterAssist.ToString()}%", unlocked));
        }

        if (config.MoreAssist > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel(
                UserDataService.GetGeneralConfigValue(GeneralConfigType.VIP_MSG_MoreAssist),
                $"{config.MoreAssist.ToString()}%", unlocked));
        }

        // The rows are collected in a local collection and assigned once, so bindings see a single
        // property change carrying the complete set.
        VIPBonusList = vipBonusList;
    }

    private VipLevelUpElementViewModel CreateVIPBonusElementViewModel(string name, string value, bool unlocked)
    {
        return new VipLevelUpElementViewModel(name, value);
    }

    public void init()
    {
        
    }

    protected override bool DoClose()
    {
        return Close(this);
    }

    protected override void Dispose(bool disposing)
    {
        // The requester's callback runs with null before any chained panel is opened.
        if (RequestedBy != null && RequestedBy.CallBack != null)
            RequestedBy.CallBack.Invoke(null);

        // While the cached level still trails the user's VIP level, this opens the next level-up
        // panel, whose constructor performs the next increment. Otherwise the chain ends here.
        if (GameController.Instance.StatusBarViewModel.CachedUserLevel < UserDataService.UserData.UserVIP_Level)
            ShowViewModel<VIPLevelUpPanelViewModel>();
        else
        {
            GameController.Instance.IsVipLevelupShowing = false;
            GameController.Instance.MainMenuViewModel.OrderViewModel.ShowCloseUpAsset();
        }
        base.Dispose(disposing);
    }
}
