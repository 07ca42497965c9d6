/*
 * Backs the VIP panel: a list of every configured VIP level, plus a page of bonuses for the
 * selected level. The constructor captures the user's current level config and point progress.
 * Init settles the selected level, builds the level list and hides characters. Clicking a level
 * element calls back into UpdateBonusPage, which rebuilds the bonus rows. SelectedVIPLevelConfig
 * and CanJump use static backing fields, so every instance shares their values. On disposal the
 * panel either restores the order close-up asset or, after the store command, opens the gem
 * purchase panel.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;

public class VIPPanelViewModel : BaseViewModel
{
    private ObservableCollection<VIPLevelElementViewModel> _VIPLevelList = new ObservableCollection<VIPLevelElementViewModel>();
    public ObservableCollection<VIPLevelElementViewModel> VIPLevelList
    {
        get { return _VIPLevelList; }
        set
        {
            _VIPLevelList = value;
            RaisePropertyChanged(() => VIPLevelList);
        }
    }

    private ObservableCollection<VIPBonusElementViewModel> _VIPBonusList = new ObservableCollection<VIPBonusElementViewModel>();
    public ObservableCollection<VIPBonusElementViewModel> VIPBonusList
    {
        get { return _VIPBonusList; }
        set
        {
            _VIPBonusList = value;
            RaisePropertyChanged(() => VIPBonusList);
        }
    }

    public VIPLevelConfig CurrentVIPLevelConfig { get; private set; }

    private bool _IsLocked;
    public bool Islocked
    {
        get { return _IsLocked; }
        set
        {
            _IsLocked = value;
            RaisePropertyChanged(() => Islocked);
        }
    }

    private string _VIPLevel;

    public string VIPLevel
    {
        get { return _VIPLevel; }
        set
        {
            _VIPLevel = value;
            RaisePropertyChanged(() => VIPLevel);
        }
    }

    private string _VIPPoint;

    public string VIPPoint
    {
        get { return _VIPPoint; }
        set
        {
            _VIPPoint = value;
            RaisePropertyChanged(() => VIPPoint);
        }
    }

    private string _RequiredPoint;

    public string RequiredPoint
    {
        get { return _RequiredPoint; }
        set
        {
            _RequiredPoint = value;
            RaisePropertyChanged(() => RequiredPoint);
        }
    }

    /// <summary>
    /// Because this field is static, a selection left by one instance is seen by the next. Init
    /// keeps a non-null value, and Dispose sets it back to null.
    /// </summary>
    private static VIPLevelConfig _SelectedVIPLevelConfig;

    public VIPLevelConfig SelectedVIPLevelConfig
    {
        get { return _SelectedVIPLevelConfig; }
        set
        {
            _SelectedVIPLevelConfig = value;
            RaisePropertyChanged(() => SelectedVIPLevelConfig);
        }
    }

    private string _VIPLogoLevel;
    public string VipLogoLevel
    {
        get { return _VIPLogoLevel; }
        set
        {
            _VIPLogoLevel = value;
            RaisePropertyChanged(() => VipLogoLevel);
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
    private string _VIPDefaultTexturePath;
    public string VIPDefaultTexturePath
    {
        get { return _VIPDefaultTexturePath; }
        set
        {
            _VIPDefaultTexturePath = value;
            RaisePropertyChanged(() => VIPDefaultTexturePath);
        }
    }

    private string _DefaultDescription;
    public string DefaultDescription
    {
        get { return _DefaultDescription; }
        set
        {
            _DefaultDescription = value;
            RaisePropertyChanged(() => DefaultDescription);
        }
    }

    /// <summary>
    /// This is the fraction of points earned toward the current level's requirement. It is computed
    /// once in the constructor and raises no change notification.
    /// </summary>
    public float VipPtBarProgress;

    /// <summary>
    /// Records whether Init hid the characters, so DoClose shows them again only in that case.
    /// </summary>
    private bool _wasShowingCustomers = false;

    public VIPPanelViewModel(UserDataService userDataService)
    {
        GameController.Instance.MainMenuViewModel.OrderViewModel.HideCloseUpAsset();
        UserDataService = userDataService;
        CurrentVIPLevelConfig = UserDataService.CurrentVIPLevelConfig;
        // Displayed after the point count as '/N', for example '/500'.
        RequiredPoint = "/" + userDataService.CurrentVIPLevelConfig.RequirePoints.ToString();
        // The float cast keeps the fraction, so 120 points of 500 required gives 0.24.
        VipPtBarProgress = (float)UserDataService.UserData.UserVIP_Pt / userDataService.CurrentVIPLevelConfig.RequirePoints;
    }

    private VIPLevelElementViewModel CreateVIPLevelElementViewModel(VIPLevelConfig config)
    {
        // Each level element receives OnLevelClicked, so selecting it rebuilds the bonus page for
        // that element's config.
        return new VIPLevelElementViewModel(config, OnLevelClicked);
    }

    private VIPBonusElementViewModel CreateVIPBonusElementViewModel(string name, string value, bool unlocked)
    {
        return new VIPBonusElementViewModel(name,value, unlocked);
    }

    private void OnLevelClicked(VIPLevelConfig config)
    {
        UpdateBonusPage(config);
    }

    /// <summary>
    /// The chosen level drives the background, the lock state and the rows. Islocked compares
    /// against the user's live VIP level, while unlocked compares against the config captured in
    /// the constructor. Example: a user at level 3 viewing level 4 gets Islocked true and rows with
    /// unlocked false.
    /// </summary>
    private void UpdateBonusPage(VIPLevelConfig config)
    {
        VIPLevelTexturePath = config.BGPath;
        SelectedVIPLevelConfig = config;
        Islocked = (config.VipLevel > UserDataService.UserData.UserVIP_Level);

        var vipBonusList = new ObservableCollection<VIPBonusElementViewModel>();
        var unlocked = (CurrentVIPLevelConfig.VipLevel >= config.VipLevel);
        var rewardCount = UserDataService.GetVIPRewardCount(config);
        // A positive reward count puts a bundle row first, named by BundleName and with an empty
        // value.
        if (rewardCount > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel(config.BundleName,
                string.Format("{0}",string.Empty),unlocked));
        }
         
        // The remaining rows follow a fixed order and appear only for bonuses above zero, using
        // hard-coded labels. Most values show as a percent; keys and mystery picks show '+N
        // extra'.
        if (config.FasterOrderTime > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel("Faster Orders",
                string.Format("{0}%" , config.FasterOrderTime.ToString()),unlocked));
        } 

        if (config.IAPCurrencyBought > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel("Extra Bought Currency",
                string.Format("{0}%" , config.IAPCurrencyBought.ToString()),unlocked));
        } 

        if (config.CleanupBonus > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel("Extra Cleanup Cash",
                string.Format("{0}%" , config.CleanupBonus.ToString()),unlocked));
        }

        if (config.DesignPrice > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel("Lower Design Prices",
                string.Format("{0}%" , config.DesignPrice.ToString()),unlocked));
        } 

        if (config.RackTableCapacityPrices > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel("Lower Capacity Prices",
                string.Format("{0}%" , config.RackTableCapacityPrices.ToString()),unlocked));
        }

        if (config.LookItemPrices > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel("Lower Look Prices",
                string.Format("{0}%" , config.LookItemPrices.ToString()),unlocked));
        }

        if (config.SoldBonus > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel("Extra Sellout Cash",
                string.Format("{0}%" , config.SoldBonus.ToString()),unlocked));
        }

        if (config.QuestReward_XP > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel("Extra Quest XP",
                string.Format("{0}%" , config.QuestReward_XP.ToString()),unlocked));
        } 

        if (config.TileWallPrices > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel("Lower Wall & Tile Prices",
                string.Format("{0}%" , config.TileWallPrices.ToString()),unlocked));
        }

        if (config.FurniturePrices > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel("Lower Furniture Prices",
                string.Format("{0}%" , config.FurniturePrices.ToString()),unlocked));
        }

        if (config.UserExtraMaxKeys > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel("Extra Key Capacity",
                string.Format("+{0} extra" , config.UserExtraMaxKeys.ToString()),unlocked));
        }

        if (config.ExtraGachaPick > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel("Extra Mystery pick",
                string.Format("+{0} extra" , config.ExtraGachaPick.ToString()),unlocked));
        }

        if (config.FasterAssist > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel("Faster Assist Requests",
                 string.Format("{0}%" , config.FasterAssist.ToString()),unlocked));
        }

        if (config.MoreAssist > 0)
        {
            vipBonusList.Add(CreateVIPBonusElementViewModel("More Assist Requests",
                 string.Format("{0}%" , config.MoreAssist.ToString()),unlocked));
        }

        VIPBonusList = vipBonusList;
    }

    public void Init()
    {
        // Keeps a selection already held in the shared static field; otherwise it falls back to
        // the config for the user's VIP level.
        SelectedVIPLevelConfig = SelectedVIPLevelConfig != null ? SelectedVIPLevelConfig : UserDataService.GetVIPLevelConfig(UserDataService.UserData.UserVIP_Level);
        // Creates one element for each entry of VIPLevelConfigList, in that list's order.
        VIPLevelList =
            new ObservableCollection<VIPLevelElementViewModel>(
                UserDataService.VIPLevelConfigList.Select(x => CreateVIPLevelElementViewModel(x)));

        // Characters are hidden only if they were selectable on entry, and the flag records this
        // for DoClose.
        _wasShowingCustomers = GameController.Instance.CharacterService.CanSelectCharacter;
        if(_wasShowingCustomers)
            GameController.Instance.CharacterService.HideCharacters();
    }

    void onSelectedChange()
    {

    }

    private static bool _CanJump;
    public bool CanJump
    {
        get { return _CanJump; }
        set
        {
            _CanJump = value;
            RaisePropertyChanged(() => CanJump);
        }
    }
    /// <summary>
    /// Takes the first element whose config level equals viplevel and calls its Scroll.
    /// </summary>
    public void jumpToLevel(int viplevel)
    {
        VIPLevelElementViewModel cur_vip = null;
        foreach (VIPLevelElementViewModel it in VIPLevelList)
        {
            if (it.VIPLevelConfig.VipLevel == viplevel)
            {
                cur_vip = it;
                break;
            }
        }
        cur_vip.Scroll();
    }
    void vipFeatures(bool targetVipLvEqualsUserVipLv, int targetVipLv)
    {

    }

    private bool _GotoStore = false;
    public ICommand GoToStoreCommand
    {
        get { return new MvxCommand(DoGoToStore); }
    }
    /// <summary>
    /// Dispose reads this flag to open the gem store instead of restoring the close-up asset.
    /// </summary>
    private void DoGoToStore()
    {
        _GotoStore = true;
        DoClose();
    }

    protected override bool DoClose()
    {
        if(_wasShowingCustomers)
            GameController.Instance.CharacterService.ShowCharacters(true);

        return Close(this);
    }

    protected override void Dispose(bool disposing)
    {
        // The requester's callback runs with null before anything else is done.
        if (RequestedBy != null && RequestedBy.CallBack != null)
            RequestedBy.CallBack.Invoke(null);

        // Clearing the static selection stops the next panel's Init from reusing this panel's
        // level.
        SelectedVIPLevelConfig = null;

        if (_GotoStore)
            GameController.Instance.MainMenuViewModel.ShowIapPanel(CurrencyType.CURRENCY_GEM, 0, null);
        else
            GameController.Instance.MainMenuViewModel.OrderViewModel.ShowCloseUpAsset();

        base.Dispose(disposing);
    }
}
