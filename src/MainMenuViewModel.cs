/*
 * Builds the main-menu view model and starts a game session from saved user data. The constructor
 * registers this instance with `GameController`, reads the level and VIP configs, subscribes to
 * user-data changes and creates and initialises each child panel view model in a fixed order. It
 * then splits on first launch versus a returning player, loads the shop, queues popups and sign-in
 * onto the main thread and sends statistics. Before each stage it writes a progress label into
 * `message`, so the outer catch can report the last stage reached before rethrowing. The remaining
 * members are bindable properties that raise change notifications, plus backing fields for
 * commands and state used elsewhere in this partial class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Plugins.Messenger;
using DG.Tweening;
using SellaZo.Services;
using UnityEngine;
using Random = UnityEngine.Random;
using SellaZo.Models.DB;
using EvdaFen;
using EvdaFen.IO;
using EvdaFen.Threading;
using EvdaFen.Services.SaveToGallery;
using Prime31;

public partial class MainMenuViewModel : BaseViewModel
{
    /// <summary>
    /// Runs the whole session start-up as one sequence inside a try block. Any exception thrown
    /// outside the two inner try blocks ends construction and is rethrown after logging.
    /// </summary>
    public MainMenuViewModel(UserDataService userDataService)
    {
        // Progress label that the catch block reports. Each later assignment to `message` marks
        // the stage that is about to run.
        message = "MainMenuLog:begin";
        try
        {
            // Registered first, so anything reached from the following steps that reads
            // `GameController.Instance.MainMenuViewModel` already gets this instance.
            GameController.Instance.MainMenuViewModel = this;
            UserDataService = userDataService;
            message = "MainMenuLog:GetLevelConfig start";
            // Both configs are looked up once from the current `UserLevel` and `UserVIP_Level`,
            // and their setters are private. Nothing in this file reassigns them after
            // construction.
            CurrentLevelConfig = UserDataService.GetLevelConfig(UserDataService.UserData.UserLevel);
            CurrentVIP_LevelConfig = UserDataService.GetVIPLevelConfig(UserDataService.UserData.UserVIP_Level);
            // A weak subscription: `UserData` does not keep this view model alive. The
            // subscription object is passed to `AddDisposable` so it stays referenced, because a
            // weak subscription stops delivering changes once its object is collected.
            AddDisposable(UserDataService.UserData.WeakSubscribe(() => UserDataService.UserData.UserXp,
                                                                 UpdateXp));
            AddDisposable(UserDataService.UserData.WeakSubscribe(() => UserDataService.UserData.UserKey,
                                                                 UpdateKey));

            // The lambda adapts the property-changed event arguments to
            // `RefreshReadyContestCount`'s `(sender, e)` signature.
            AddDisposable(UserDataService.UserData.WeakSubscribe(() => UserDataService.UserData.UserContestCount,
                                                                (object sender, System.ComponentModel.PropertyChangedEventArgs e) => RefreshReadyContestCount(sender, e)));
            AskForAdvice = new AskForAdviceViewModel();
            message = "MainMenuLog:SlotPanel init start";
            // The slot panel is built and initialised before the order panel.
            // `OrderViewModel.SlotPanel` is assigned only after `OrderViewModel.Init()` has run,
            // so `Init` sees no slot panel.
            SlotPanel = new SlotPanelViewModel(UserDataService);
            SlotPanel.Init();
            message = "MainMenuLog:OrderViewModel init start";
            OrderViewModel = new OrderViewModel(userDataService);
            OrderViewModel.Init();
            OrderViewModel.SlotPanel = SlotPanel;
            GameController.Instance.SlotPanel = SlotPanel;
            message = "MainMenuLog:DecorateViewModel init start";
            // Assigned through the property setter, which raises a change notification. Because
            // the field is set here, the lazy creation in the getter does not run during
            // construction.
            DecorateViewModel = new DecorateViewModel(userDataService);
            DecorateViewModel.Init();
            message = "MainMenuLog:StatusBar init start";
            // The status bar receives this view model while `DressupViewModel`, `ContestViewModel`
            // and the later panels are still null.
            StatusBar = new StatusBarViewModel(this);
            message = "MainMenuLog:StatusBar init start 1";
            StatusBar.Init();
            message = "MainMenuLog:StatusBar init start 2";
            // The callback is attached after `StatusBar.Init()`, so it is not set while `Init`
            // runs.
            StatusBar.ContestIndicatorViewModel.Callback = OnContestRequirementGoCallback;
            message = "MainMenuLog:DressupViewModel init start";
            DressupViewModel = new DressupViewModel(userDataService);
            DressupViewModel.Init();
            message = "MainMenuLog:ContestViewModel init start";
            ContestViewModel = new ContestViewModel(userDataService);
            ContestViewModel.Init();
            message = "MainMenuLog:SpecialDealIndicatorViewModel init start";
            SpecialDealIndicatorViewModel = new SpecialDealIndicatorViewModel(userDataService);
            SpecialDealIndicatorViewModel.Init();
            message = "MainMenuLog:MultiBoutiquesPanelViewModel init start";
            MultiBoutiquesPanelViewModel = new MultiBoutiquesPanelViewModel(userDataService);
            MultiBoutiquesPanelViewModel.Init();
            message = "MainMenuLog:BoostUpPanelViewModel init start";
            BoostUpPanelViewModel = new BoostUpPanelViewModel(userDataService);
            BoostUpPanelViewModel.Init();

            message = "MainMenuLog:isFirstLaunch handling start";
            // The flag is read before `TimeDependentFirstLaunchSetup` runs. Every later
            // first-launch decision in this constructor uses this saved copy, not the live
            // `UserData` value.
            isFirstLaunch = UserDataService.UserData.IsFirstLaunch;
            UserDataService.TimeDependentFirstLaunchSetup();
            message = "MainMenuLog:Stats LogLevelUp start";
            Mvx.Resolve<StatisticsService>().LogLevelUp();
            if (isFirstLaunch)
            {
                // The coroutine is queued on the main-thread dispatcher, not run inline. The level
                // statistic is sent only on first launch.
                var rtn = UIThreadDispatcher.Instance.EnqueueOnMainThread(
                    SendLevel1Statistic(UserDataService.UserData.UserLevel.ToString()));
            }

            message = "MainMenuLog:Stats other logging";
            // Starts a timing interval named "Level_1" from the current
            // `UserDataService.GameTime`.
            OmgGoogleAnalyticsService.Instance.StartTimingInterval(string.Format("Level_1"),
                                                                    UserDataService.GameTime, false);
            OmgGoogleAnalyticsService.Instance.LogScreen("LevelUp");

            // The token for the header-UI subscription is kept in `_headerUIMessageToken`.
            _headerUIMessageToken = Subscribe<HeaderUIMessage>(UpdateHeaderUI);

            message = "MainMenuLog:PrepareForIap start";
            Mvx.Resolve<OmgIapService>().PrepareForIap(userDataService);

            message = "MainMenuLog:PrepareForPollJoyReward start";
            PrepareForPollJoyReward();

            message = "MainMenuLog:PrepareForAdmobReward start";
            PrepareForAdmobReward();

            // The chained assignment sets both flags to true, and each setter raises its own
            // change notification.
            ShowXpContainer = ShowCoinGemContainer = true;

            message = "MainMenuLog:DevManager start";
            DevSingleTon<DevManager>.Instance.Register(this);
            RegChangeStateMessage();

            UpdateNagButtonState();

            message = "MainMenuLog:ReloadBoutique start";
            OmgGoogleAnalyticsService.Instance.LogEvent("Loading", "Load Boutique Start", "1", 1);
            // Staff creation with argument 1 happens for every player, before the first-launch
            // branch.
            GameController.Instance.CharacterService.CreateStaff(1);

            // Returning players first get offline progress computed from the current game time and
            // the elapsed offline time. Then `OnUpgrade` runs on the quest, furniture, wallpaper
            // and floor-tile services and finally on `GameController`, in that order.
            if (!isFirstLaunch)
            {
            message = "MainMenuLog:Not-isFirstLaunch handling start";

                UserDataService.OfflineGameCalculations(GameTime.CurrentGameTime, GameTime.ElapsedOfflineGameTime);
                GameController.Instance.QuestService.OnUpgrade ();
                GameController.Instance.FurnitureService.OnUpgrade ();
                GameController.Instance.WallpaperService.OnUpgrade ();
                GameController.Instance.FloorTileService.OnUpgrade ();
                GameController.Instance.OnUpgrade ();
            }
            else
            {
                // New players skip the `OnUpgrade` pass. These three `UserConfigKey` entries are
                // set to 1 directly instead.
                UserConfigService.Instance.SetInt(UserConfigKey.unlock_owned_wallpaper_2_32, 1);
                UserConfigService.Instance.SetInt(UserConfigKey.unlock_owned_floortile_2_32, 1);
                UserConfigService.Instance.SetInt(UserConfigKey.makeup_upgrade_2_46, 1);
            }



            message = "MainMenuLog:LoadWholeShop SetBoutique";
            // The current boutique id is set to 1 before `LoadWholeShop`, and this order is kept.
            GameController.Instance.SetCurrentBoutiqueId (1);

            message = "MainMenuLog:LoadWholeShop StartBoutiqueLoad";
            GameController.Instance.LoadWholeShop ();


            message = "MainMenuLog:OfflineRemoveAsset start";
            int wallpaperCount, floorTileCount;
            // Declared at this scope because the two `out` counts are passed to `ShowReturnPopups`
            // further down.
            GameController.Instance.FurnitureService.OfflineRemoveAsset(out wallpaperCount, out floorTileCount);

            message = "MainMenuLog:SaveGameTime start";
            // Game time is saved after the offline calculations and the asset removal have run.
            UserDataService.SaveGameTime ();
            message = "MainMenuLog:SaveGameTime end";

            // If the gem balance is above `GameController.Instance.MaxGemAmount`, the per-session
            // counter goes up by one and the new value is logged. For example, a stored count of 2
            // becomes 3.
            if (userDataService.UserData.UserGem > GameController.Instance.MaxGemAmount)
            {
                int temp = UserConfigService.Instance.GetInt(UserConfigKey.CheatGemSessionCount);
                UserConfigService.Instance.SetInt(UserConfigKey.CheatGemSessionCount, temp + 1);
                GameController.Instance.Log(UserConfigService.Instance.GetInt(UserConfigKey.CheatGemSessionCount).ToString());
            }

            // Runs only for returning players whose available quest ids do not include 4001.
            // Errors here are logged and swallowed, so construction continues, unlike the outer
            // catch, which rethrows.
            if (!isFirstLaunch && !GameController.Instance.QuestService.AvailQuestIdList.Contains(4001))
            {
                try
                {
                    var enqueueCheckAndShowMysteryPanel = UIThreadDispatcher.Instance.EnqueueOnMainThread(CheckAndShowMysteryPanel());

                    message = "MainMenuLog:Enqueue ShowReturnPopups start";
                    var enqueueShowReturnPopups = UIThreadDispatcher.Instance.EnqueueOnMainThread(ShowReturnPopups(wallpaperCount, floorTileCount));
                    message = "MainMenuLog:Enqueue ShowReutrnGameAds start";
                    var enqueueShowReutrnGameAds = UIThreadDispatcher.Instance.EnqueueOnMainThread(ShowReutrnGameAds());

                    message = "MainMenuLog:Checking User Quest have finished and no reward";
                    GameController.Instance.QuestService.CheckQuestFinishedAndNotRewardYet();
                    message = "MainMenuLog:Checking ContestFinishNotReward";
                    GameController.Instance.ContestService.CheckContestFinishedAndNotRewardYet();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            try
            {
                // Writes one comma-separated "log_in" record of local, unbiased and game-time
                // values. It has its own try so a logging failure does not abort start-up.
                AppDelegate.TimeLog.LogToTransactionFile(
                    string.Join(",",new[] {"log_in",
                        DateTime.Now.ToString(),
                        UnbiasedTime.Instance.Now().ToString(),//使用當機時間差
                        UnbiasedTime.Instance.timeOffset.ToString(),
                        GameTime.Time.ToString(),//讀檔時間(App記錄的)
                        GameTime.ElapsedOfflineGameTime.ToString(),//經過時間(App累計的)
                        GameTime.CurrentGameTime.ToString(),//現在時間
                        GameTime.StartGameServerTime.AddSeconds(GameTime.TimeSinceReturn).ToString(),//回來時間
                        GameTime.Calculated.ToString()}//是否更新時間
                         ),true);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            message = "MainMenuLog:Enqueue AutoSignInGooglePlay start";

            // Google Play auto sign-in is queued on the main thread rather than run inline.
            var enqueueAutoSignInGooglePlay = UIThreadDispatcher.Instance.EnqueueOnMainThread(AutoSignInGooglePlay ());
            UserDataService.UserStatLogger.LoadingTime.Stop();
            // The `(int)` cast truncates the session time. For example, 12.9 seconds is logged as
            // 12.
            int sessionTimeSecs = (int) UserDataService.UserStatLogger.SessionTime.Elapsed.TotalSeconds ;

            message = "MainMenuLog:_triggerSpecialDealBundleDownload start";
            _triggerSpecialDealBundleDownload();

            message = "Init Finished Contest";
            // For each finished contest, calls `IsItemExist` on the reward item returned by
            // `GetRewardItem(UserDataService)`.
            foreach (var v in GameController.Instance.ContestService.AllFinishContestList)
            {
                var rn = GameController.Instance.OmgBundleUpdateService.IsItemExist(v.GetRewardItem(UserDataService));
            }
            message = "MainMenuLog:Stats LogLoadingFinished start";
            Mvx.Resolve<StatisticsService>().LogLoadingFinished(sessionTimeSecs);


            message = "MainMenuLog:Check facebook it is login";
            // Only when Facebook is initialised and the session is valid: a stored `facebookId` of
            // "none" or empty is reported through `LogFacebookIssue`.
            if (FacebookService.Inited && FacebookCombo.isSessionValid())
            {
                if (Preferences.Instance.GetString(UserConfigKey.facebookId) == "none" ||
                    Preferences.Instance.GetString(UserConfigKey.facebookId) == string.Empty
                )
                {
                    StatisticsService.LogFacebookIssue();
                }
            }

            message = "MainMenuLog:success";
            // Inside these lambdas, `message` is the incoming messenger message, which shadows the
            // progress-label field of the same name.
            Subscribe<ResumeGameMessage>((message) => this.ResumeGame (message));
            Subscribe<PauseGameMessage>((message) => this.PauseGame (message));

            GameController.Instance.QuestService.CheckExistingQuestComplete ();
            UserDataService.CreateUserSlotsByLevel (UserDataService.UserData.UserLevel);
            // Event names carry the level as a suffix. At level 5 the events are "current_gem_lv5"
            // with the gem count and "current_cash_lv5" with the coin count.
            TenjinService.SendEvent ("current_gem_lv" + UserDataService.UserData.UserLevel, UserDataService.UserData.UserGem);
            TenjinService.SendEvent ("current_cash_lv" + UserDataService.UserData.UserLevel, UserDataService.UserData.UserCoin);
        }
        catch (Exception e)
        {
            // Logs three things in order: a wrapper exception naming the last stage stored in
            // `message`, then the original exception, then its inner exception if there is one.
            // The exception is then rethrown to the caller.
            Debug.LogException(new Exception(string.Format("MainMenuViewModel constructor init failed: {0}",message)));
            Debug.LogException(e);
            if (e.InnerException != null)
            {
                Debug.LogException(e.InnerException);
            }
            throw e;
        }
    }

    #region Variables

    /// <summary>
    /// Always returns "android".
    /// </summary>
    public string Platform
    {
        get
        {
            return "android";
        }
    }

    public LevelConfig CurrentLevelConfig { get; private set;}

    public VIPLevelConfig CurrentVIP_LevelConfig { get; private set;}


    /// <summary>
    /// Starts at -1. The setter raises a change notification on every assignment, even when the
    /// value is unchanged.
    /// </summary>
    private int _SelectedIndex = -1;
    public int SelectedIndex
    {
        get
        {
            return _SelectedIndex;
        }
        set
        {
            _SelectedIndex = value;
            RaisePropertyChanged(() => SelectedIndex);                                 
        }
    }

    private OrderViewModel _OrderViewModel;
    public OrderViewModel OrderViewModel
    {
        get
        {
            return _OrderViewModel;
        }
        set
        {
            _OrderViewModel = value;
            RaisePropertyChanged(() => OrderViewModel);
        }
    }

    private DecorateViewModel _DecoratePanelViewModel;
    /// <summary>
    /// The getter lazily rebuilds the panel. When the field is null it creates one through the
    /// setter, which raises a change notification, calls `Init`, and then returns the new field
    /// value.
    /// </summary>
    public DecorateViewModel DecorateViewModel
    {
        get
        {
            if(_DecoratePanelViewModel == null)
            {
                GameController.Instance.Log("Load decroate needed");
                DecorateViewModel = new DecorateViewModel(UserDataService);
                DecorateViewModel.Init();
            }

            return _DecoratePanelViewModel;
        }
        set
        {
            _DecoratePanelViewModel = value;
            RaisePropertyChanged(() => DecorateViewModel);
        }
    }

    private DressupViewModel _dressupViewModel;
    public DressupViewModel DressupViewModel
    {
        get
        {
            return _dressupViewModel;
        }
        set
        {
            _dressupViewModel = value;
            RaisePropertyChanged(() => DressupViewModel);
        }
    }


    private ContestViewModel _contestViewModel;
    public ContestViewModel ContestViewModel
    {
        get
        {
            return _contestViewModel;
        }
        set
        {
            _contestViewModel = value;
            RaisePropertyChanged(() => ContestViewModel);
        }
    }

    private BoostUpPanelViewModel _boostUpPanelViewModel;
    public BoostUpPanelViewModel BoostUpPanelViewModel
    {
        get{ return _boostUpPanelViewModel; }
        set
        {
            _boostUpPanelViewModel = value;
            RaisePropertyChanged(() => BoostUpPanelViewModel);
        }
    }

    /// <summary>
    /// The backing field is public, so it can be written without going through the notifying
    /// setter.
    /// </summary>
    public MultiBoutiquesPanelViewModel _multiBoutiquesPanelViewModel;
    public MultiBoutiquesPanelViewModel MultiBoutiquesPanelViewModel
    {
        get{ return _multiBoutiquesPanelViewModel; }
        set
        {
            _multiBoutiquesPanelViewModel = value;
            RaisePropertyChanged(() => MultiBoutiquesPanelViewModel);
        }
    }

    public AskForAdviceViewModel AskForAdvice { set; get; }


    public ProfilePanelViewModel ProfilePanelViewModel { set; get;}


    public SlotPanelViewModel SlotPanel { get; private set;}


    public StatusBarViewModel StatusBar { get; private set;}

    public SpecialDealIndicatorViewModel SpecialDealIndicatorViewModel { get; private set; }

    private MvxSubscriptionToken _headerUIMessageToken;

    /// <summary>
    /// Backed by `_ShowMainMenuBar`, declared below with an initial value of false.
    /// </summary>
    public bool ShowMainMenuBar
    {
        get
        {
            return _ShowMainMenuBar;
        }
        set
        {
            _ShowMainMenuBar = value;
            RaisePropertyChanged(() => ShowMainMenuBar);                                  
        }

    }

    private bool _ShowMainMenuBar = false;

    private bool _showVipBtn;
    public bool ShowVipBtn
    {
        get
        {
            return _showVipBtn;
        }
        set
        {
            _showVipBtn = value;
            RaisePropertyChanged(() => ShowVipBtn);
        }
    }

    private bool _showXpContainer;
    public bool ShowXpContainer
    {
        get
        {
            return _showXpContainer;
        }
        set
        {
            _showXpContainer = value;
            RaisePropertyChanged(() => ShowXpContainer);
        }
    }

    private bool _showCoinGemContainer;
    public bool ShowCoinGemContainer
    {
        get
        {
            return _showCoinGemContainer;
        }
        set
        {
            _showCoinGemContainer = value;
            RaisePropertyChanged(() => ShowCoinGemContainer);
        }
    }

    private bool _showNagButton;
    public bool ShowNagButton
    {
        get
        {
            return _showNagButton;
        }
        set
        {
            _showNagButton = value;
            RaisePropertyChanged(() => ShowNagButton);
        }
    }

    private bool _showXpDetailsBox;
    public bool ShowXpDetailsBox
    {
        get
        {
            return _showXpDetailsBox;
        }
        set
        {
            _showXpDetailsBox = value;
            RaisePropertyChanged(() => ShowXpDetailsBox);
        }
    }

    /// <summary>
    /// Bound count of ready contests. The setter notifies on every assignment.
    /// </summary>
    private int _readyCountestCount;
    public int ReadyContestCount
    {
        get
        {
            return _readyCountestCount;
        }
        set
        {
            _readyCountestCount = value;
            RaisePropertyChanged(() => ReadyContestCount);
        }
    }

    private bool _EnableBoostToggle;

    /// <summary>
    /// Holds the first-launch flag as read in the constructor, before
    /// `TimeDependentFirstLaunchSetup` runs.
    /// </summary>
    private bool isFirstLaunch = false;

    #region Toggle
    private string _StartMessage = string.Empty;
    private ICommand _ToggleCheatCommand;
    int ToggleTime = 0;
    private bool _ShowDealCollectorBtn;
    #endregion

    private ICommand _ShowDealCollectorPanelCommand;
    private ICommand _GainXpCommand;
    private ICommand _GainCoinsCommand;
    private ICommand _GainGemsCommand;
    private ICommand _ResetGameCommand;

    public bool IsPaused;

    private ICommand _ShowNagAdsCommand;
    private ICommand _GainKeysCommand;
    private ICommand _ContestCommand;
    private bool _isBannerHidden;
    private bool rewardBasedEventHandlersSet;
    private Action<string> showAlertPromptCb;
    private bool IsOpenedWeb;

    /// <summary>
    /// These string fields all start empty rather than null.
    /// </summary>
    private string brandId = string.Empty;
    private string cheatId = string.Empty;
    private string occasionId = string.Empty;
    private string level = string.Empty;
    private string refId = string.Empty;
    private string searchStr = string.Empty;
    private string contestIdStr = string.Empty;
    private string contestRanking = string.Empty;
    private string contestTotalUsers = string.Empty;
    private string _NextBoxTime = string.Empty;
    private string targetBoutiqueLevelStr = string.Empty;
    private string notificationNextSec = string.Empty;
    private string productId = string.Empty;
    private string fakeServerTime = string.Empty;

    private List<Contest> _contestList;
    private string cheatingContestList = string.Empty;
    private string CheatContestIds = string.Empty;
    private List<Character> characterList;
    private List<Character> staffList;
    private DialogCharacter c;
    private int faceAnimationId = 633;
    private int bodyAnimationId = 689;

    #region Properties

    private ICommand _ShowProfileCommand;

    private ICommand _showSettingsCommand;

    private ICommand _showHireStaffCommand;

    #region Cross Promo Reset

    private ICommand _resetCrossPromoCommand;

    #endregion Cross Promo Reset

    private ICommand _showQuestCommand;

    private ICommand _showGoogleCommand;

    #region Tab Command

    /// <summary>
    /// `_state` holds the current main state and `_preState` a second one; their use is in other
    /// parts of this class.
    /// </summary>
    private MainState _state;
    private MainState _preState;

    private ICommand _tabCommand;

    #endregion Tab Command

    private MvxSubscriptionToken _changeStateToken;

    /// <summary>
    /// Three separate flags for the contest winner, started and result popups.
    /// </summary>
    private bool ContestWinnerShown;
    private bool ContestStartedShown;
    private bool ContestResultShown;

    private string _textureQuestCharacterIconName;
    #endregion

    #region CrossPromo ads

    private OmgCrossPromoService _crossPromoService;
    /// <summary>
    /// Starts false until the cross-promo check records otherwise.
    /// </summary>
    private bool _checkedCrossPromo = false;

    #endregion CrossPromo ads

    /// <summary>
    /// The slot bar starts active.
    /// </summary>
    private bool _slotBarIsActive = true;

    private ChangeToDecorateStateParameter _decorateStateParam;
    private bool ShowAdsAfterGoNormalState = false;

    private int lastLevelUp = 0;

    /// <summary>
    /// Each stored action is a callback for when the named panel or popup closes.
    /// </summary>
    private Action _onIapPanelClosedCallback;
    private Action _onRequirementNotMetPanelClosedCallback;
    private Action _onContestIndicatorClosedCallback;
    private Action _onCapacityPopupClosedCallback;

    #endregion

    #region Camera functions
    /// <summary>
    /// State for the boutique snapshot feature: the gallery service, flags for the capture and
    /// preview panels, the status-bar type to restore afterwards, and the captured texture.
    /// </summary>
    private ISaveToGalleryService _galleryService;
    private bool _showTakeBoutiqueSnapShot;
    private bool _showBoutiqueSnapshotPreview;
    private bool beforeEnterSnapshotBoutiqueWorldOverlayCamera;
    private StatusBarViewModel.StatusBarType prevBarType;

    private ICommand _firstOpenTakeBoutiqueSnapshotPanelAndHideUICommand;
    private ICommand _openTakeBoutiqueSnapshotPanelCommand;
    private ICommand _openBoutiqueSnapshotPreviewCommand;
    private ICommand _cancelTakeBoutiqueSnapshotPanelCommand;

    UnityEngine.Texture2D _boutiqueSnapshotTexture;

    private ICommand _boutiqueSnapshotCommand;
    private ICommand _shareBoutiqueSnapshotCommand;
    private ICommand _saveBoutiqueSnapshotCommand;

    BoutiqueSnapshotMode _currentBoutiqueSnapshotMode;
    /// <summary>
    /// Starts null until a snapshot request supplies a callback for the captured texture.
    /// </summary>
    Action<Texture2D> _currentBoutiqueSnapshotCallback = null;

    private ICommand _okBoutiqueSnapshotCommand;
    #endregion
}
