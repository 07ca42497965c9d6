/*
 * Drives the main menu status bar: the XP, VIP-point and key readouts, the club chat list, and the
 * popups that show a shared outfit or boutique from chat. The constructor weakly subscribes to
 * user data and to the club and chat services, so their changes re-run the update handlers and
 * OnClubInfoChanged. OnClubInfoChanged either loads club history and subscribes to the club
 * channel, or listens on the channels of requested clubs. Incoming messages then reach
 * OnGetMessage or OnRequestingClubJoined, which edit ChatList in place. Init must run before any
 * message is added, because only Init or a history load creates ChatList. ShowOutfit switches
 * cameras and records what it changed, and CloseStatusBarPopups reads those flags to restore the
 * scene.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using UnityEngine;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Solvavo;
using EvdaFen.Threading;
using SellaZo.Models.DB;
using SellaZo.Services;
using Cirrious.CrossCore.WeakSubscription;

public partial class StatusBarViewModel : BaseViewModel
{
    private bool _UpdateIndicatorPosition;
    private ObservableCollection<ChatElementViewModel> _ChatList;
    private int _SocialNotifyCount = 0;
    private ClubContainer _ClubContainer = new ClubContainer();
    /// <summary>
    /// Set to true by AddToChatListImmediately after each local send so the view can react; nothing
    /// in this class sets it back to false.
    /// </summary>
    private bool _IsResetChatList = false;
    /// <summary>
    /// Holds the value IsOpenChat had before its latest assignment, so SetLastOpenChatState can
    /// step back one change.
    /// </summary>
    private bool _PreviousOpenChat;
    private bool _OpenChat;

    /// <summary>
    /// Called on every IsOpenChat assignment with the new value, including assignments that do not
    /// change it. It starts as an empty delegate so it can be invoked without a null check.
    /// </summary>
    public Action<bool> OnOpenningChatWindow = delegate {};

    private ClubInfo _ClubInfo;
    private string _ShowOutfitLevel;
    private string _ShowOutfitName;
    private bool _ShowOutfit;

    private bool _IsShowBoutqiue;

    private StatusBarType _CurrentStatusBarType = StatusBarType.Normal;
    private string _contestBgTexture;
    private int _PanelDepth;
    private bool _IsShowStatusBar = true;

    /// <summary>
    /// Share feature
    /// </summary>
    private bool _ShareBoutiqueEnabled = false;

    /// <summary>
    /// Plain field with no change notification; only SetPanelDepth writes it here.
    /// </summary>
    public bool ShowPanelMask = false;


    public StatusBarViewModel(MainMenuViewModel mmvm)
    {
        // Created first because ShowOutfit relies on it to download avatar items before the shared
        // outfit is worn.
        ProgressViewModel = new DownloadProgressViewModel();
        // Registers this instance globally; DoShareOutfit later reaches its own SocialCommand
        // through this reference.
        GameController.Instance.StatusBarViewModel = this;

        this.UserDataService = mmvm.UserDataService;
        this.CurrentLevelConfig = mmvm.CurrentLevelConfig;
        // Takes the main menu's CurrentVIP_LevelConfig as its value.
        this.NextVIP_LevelConfig = mmvm.CurrentVIP_LevelConfig;
        this.MainMenuViewModel = mmvm;

        this.ContestIndicatorViewModel = new ContestIndicatorViewModel(this.UserDataService, ContestIndicatorPosition.Boutique);
        this.ContestIndicatorViewModel.Init();

        // Each weak subscription re-runs its handler when that user data property changes and does
        // not keep this view model alive. AddDisposable ties each subscription's lifetime to the
        // view model.
        AddDisposable(this.UserDataService.UserData.WeakSubscribe(() => this.UserDataService.UserData.UserXp, UpdateXp));
        AddDisposable(this.UserDataService.UserData.WeakSubscribe(() => this.UserDataService.UserData.UserLevel, UpdateLevel));
        AddDisposable(this.UserDataService.UserData.WeakSubscribe(() => this.UserDataService.UserData.UserVIP_Pt, UpdateVipPt));
        AddDisposable(this.UserDataService.UserData.WeakSubscribe(() => this.UserDataService.UserData.UserVIP_Level, UpdateVipLevel));
        AddDisposable(this.UserDataService.UserData.WeakSubscribe(() => this.UserDataService.UserData.UserKey, UpdateKey));
        // Snapshot of the VIP level at construction, which UpdateVipLevel compares against.
        CachedUserLevel = this.UserDataService.UserData.UserVIP_Level;

        // When the club info object is replaced, it is copied here first so OnClubInfoChanged
        // works with current data.
        AddDisposable(this.ClubService.WeakSubscribe(() => this.ClubService.MyClubInfo, (s, e) => {
            this.ClubInfo = this.ClubService.MyClubInfo;
            OnClubInfoChanged();
        }));

        // Connecting or disconnecting re-runs the same club logic, so losing the connection clears
        // history state and closes club panels.
        AddDisposable(this.ChatService.WeakSubscribe(() => this.ChatService.IsConnected, (s, e) => {
            OnClubInfoChanged();
        }));

        // Runs once with the state at construction, because the subscriptions above only fire on
        // later changes.
        OnClubInfoChanged();
        this.UserDataService.CheckAndUnlockSpecialDealItems();
        this.UserDataService.EarnVIP_Pt(0, TransactionPlace.IAP);
        // Computes the initial VIP bar, since the UserVIP_Pt subscription fires only on later
        // changes.
        UpdateVipPt();
        ShowVipContainer = GameController.Instance.IsVIPFeatureEnabled;
    }

    public LevelConfig CurrentLevelConfig { get; private set; }
    public VIPLevelConfig NextVIP_LevelConfig { get; private set; }
    public DownloadProgressViewModel ProgressViewModel { get; private set; }

    /// <summary>
    /// Each bindable property below stores its value and raises a change notification on every set,
    /// even when the value is unchanged.
    /// </summary>
    public bool UpdateIndicatorPosition
    {
        get { return _UpdateIndicatorPosition; }
        set { _UpdateIndicatorPosition = value; RaisePropertyChanged(() => UpdateIndicatorPosition); }
    }

    public ObservableCollection<ChatElementViewModel> ChatList
    {
        get { return _ChatList; }
        set { _ChatList = value; RaisePropertyChanged(() => ChatList); }
    }

    public int SocialNotifyCount
    {
        get { return _SocialNotifyCount; }
        set { _SocialNotifyCount = value; RaisePropertyChanged(() => SocialNotifyCount); }
    }

    public ClubContainer ClubContainer
    {
        get { return _ClubContainer; }
        set { _ClubContainer = value; RaisePropertyChanged(() => ClubContainer); }
    }

    public bool IsResetChatList
    {
        get { return _IsResetChatList;}
        set { _IsResetChatList = value; RaisePropertyChanged(()=>IsResetChatList);}
    }

    public bool IsOpenChat
    {
        get
        {
            return _OpenChat;
        }
        set
        {
            // Saved before the overwrite. Two assignments in a row keep only the value from just
            // before the last one.
            _PreviousOpenChat = _OpenChat;
            _OpenChat = value;
            OnOpenningChatWindow(_OpenChat);
            RaisePropertyChanged(() => IsOpenChat);
            // Closing the chat sends the analytics screen back to the main menu.
            if (!_OpenChat)
            {
                //reset screen tracker
                OmgGoogleAnalyticsService.Instance.LogScreen("MainMenu");
            }
        }
    }

    public void SetLastOpenChatState()
    {
        // Goes through the setter, so the current value becomes the new previous value. A second
        // call therefore toggles back.
        IsOpenChat = _PreviousOpenChat;
    }

    public ClubInfo ClubInfo
    {
        get { return _ClubInfo; }
        set { _ClubInfo = value; RaisePropertyChanged(() => ClubInfo); }
    }

    public string ShowOutfitLevel
    {
        get { return _ShowOutfitLevel; }
        set { _ShowOutfitLevel = value; RaisePropertyChanged(() => ShowOutfitLevel); }
    }

    public string ShowOutfitName
    {
        get { return _ShowOutfitName; }
        set { _ShowOutfitName = value; RaisePropertyChanged(() => ShowOutfitName); }
    }

    public bool IsShowOutfit
    {
        get { return _ShowOutfit; }
        set { _ShowOutfit = value; RaisePropertyChanged(() => IsShowOutfit); }
    }

    public bool IsShowBoutique
    {
        get { return _IsShowBoutqiue; }
        set { _IsShowBoutqiue = value; RaisePropertyChanged(() => IsShowBoutique); }
    }

    public StatusBarType CurrentStatusBarType
    {
        get { return _CurrentStatusBarType; }
        set { _CurrentStatusBarType = value; RaisePropertyChanged(() => CurrentStatusBarType); }
    }

    public string ContestBgTexture
    {
        get { return _contestBgTexture; }
        set { _contestBgTexture = value; RaisePropertyChanged(() => ContestBgTexture); }
    }

    public int PanelDepth
    {
        get { return _PanelDepth; }
        set { _PanelDepth = value; RaisePropertyChanged(() => PanelDepth); }
    }

    public bool IsShowStatusBar
    {
        get { return _IsShowStatusBar; }
        set { _IsShowStatusBar = value; RaisePropertyChanged(() => IsShowStatusBar); }
    }

    public bool ShareBoutiqueEnabled
    {
        get { return _ShareBoutiqueEnabled; }
        set { _ShareBoutiqueEnabled = value; RaisePropertyChanged(() => ShareBoutiqueEnabled); }
    }

    private bool _showVipContainer = false;
    public bool ShowVipContainer
    {
        get { return _showVipContainer; }
        set { _showVipContainer = value; RaisePropertyChanged(() => ShowVipContainer); }
    }
    public Action OnOpenedChatWindow { get; set; } 

    public bool CanEnableSocial
    {
        get
        {
            // Int32.Parse throws if the configured join level is not an integer. Example: at user
            // level 10 with config "8", this is true only if the social feature flag is also on.
            return UserDataService.UserData.UserLevel >= Int32.Parse(UserDataService.GetGeneralConfigValue(GeneralConfigType.SocialJoinClubLevel)) 
                && GameController.Instance.IsSocialFeatureEnabled;
        }
    }

    public MainMenuViewModel MainMenuViewModel { get; private set; }
    public ContestIndicatorViewModel ContestIndicatorViewModel { get; private set; }

    // Event handler funcs

    public void OnRequestingClubJoined(ChatInfo info)
    {
        // Handles replies on the channels of clubs the user asked to join. Only a JOIN_CLUB
        // message about this user moves them into the club.
        if (info.MessageType == ChatType.JOIN_CLUB && info.UserId.Equals(DynamoDBService.MyUserProfile.user_id))
        {
            // All channels are dropped and the club id is saved before re-registering, so the
            // re-registered social service starts from the new club.
            ChatService.UnSubscribeAllChannel();
            ClubService.SaveClubId(info.ClubId);

            Setup.RegisterSocialMediaService((status) =>
            {
                // Runs only after registration reports back: it closes all club panels and popups,
                // then queues the join popup.
                GameController.Instance.CloseClubPanels(true);
                CloseStatusBarPopups(true);

                GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.JoinClub);
            });
        }
        else if (info.MessageType == ChatType.UPDATE_CLUB && info.IsRejectJoinClub)
        {
            ChatService.UnSubscribeAllChannel();
            ClubService.SaveClubId(info.ClubId);

            Setup.RegisterSocialMediaService();
        }
        else
        {
            // Any other message on a request channel is only printed.
            info.Print();
        }
    }

    public void ShowViewModel(int i)
    {
        // Numeric selector: 1 opens the gem IAP panel, 2 the VIP panel, 3 the VIP level-up panel,
        // and 4 the avatar dialog with slideshow 1. Any other value does nothing.
        if (i == 1) 
        {
            // The flag stays true until the panel's close callback clears it.
            GameController.Instance.IsIapPanelShowing = true;

            ShowViewModel<IapPanelViewModel>(new IapPanelViewModel.Parameters
            {
                CurrencyType = CurrencyType.CURRENCY_GEM,
                RequiredAmount = 0
            }, null, delegate(object temp) {
                GameController.Instance.IsIapPanelShowing = false;
            });
        }
        else if (i == 2)
        {
            GameController.Instance.IsIapPanelShowing = true;
            ShowViewModel<VIPPanelViewModel>(null, null, delegate (object temp)
            {
                GameController.Instance.IsIapPanelShowing = false;
            });
        }
        else if (i == 3)
        {
            ShowViewModel<VIPLevelUpPanelViewModel>();
        }
        else if (i == 4)
        {
            ShowViewModel<SingleAvatarDialogViewModel>(new SingleAvatarDialogViewModel.Parameters
            {
                SlideShowId = 1
            }, null, delegate (object t) 
             {
            
            });
        }
    }

    /// <summary>
    /// Brings chat state into line with the connection and club status. It then runs two one-time
    /// steps: the club popup check and the user level sync.
    /// </summary>
    public void OnClubInfoChanged()
    {
        string log = "OnClubInfoChanged\n";
        log += string.Format("IsConnected: {0}\n", ChatService.IsConnected);
        log += string.Format("ClubStatus: {0}\n", ClubService.ClubStatus);
        log += string.Format("IsLoadedHistory Loaded: {0}\n", IsLoadedHistory);
        GameController.Instance.LogWarning(log);

        if (ChatService.IsConnected)
        {
            // Int32.Parse throws if the stored profile level is not numeric.
            OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Social_Connect_RealtimeFramework", Int32.Parse(DynamoDBService.MyUserProfile.user_level));

            if (ClubService.ClubStatus == ClubStatus.YESCLUB)
            {
                // HasClub is changed inside the existing container, so the notification for
                // ClubContainer is raised explicitly.
                ClubContainer.HasClub = true;
                RaisePropertyChanged(() => ClubContainer);

                if (!IsLoadedHistory)
                {
                    // History loads asynchronously, so IsLoadedHistory is checked again in the
                    // callback. Another call may have loaded it in the meantime.
                    ClubService.GetClubChatHistory(ClubService.MyClubInfo.ClubId, (status, history) =>
                    {
                        if (!IsLoadedHistory)
                        {
                            // Drops like, unlike, delete and club update entries, then keeps the
                            // last 50 entries in their original order. Example: 120 remaining
                            // entries become entries 71 to 120.
                            ChatList = new ObservableCollection<ChatElementViewModel>(history
                                .Where(x => x.MessageType != ChatType.LIKE_MESSAGE && x.MessageType != ChatType.UNLIKE_MESSAGE &&
                                            x.MessageType != ChatType.DELETE_MESSAGE && x.MessageType != ChatType.UPDATE_CLUB)
                                .Reverse().Take(50).Reverse()
                                .Select(x => CreateChatElement(x)));

                            IsLoadedHistory = true;
                        }
                        // The channel is subscribed after the history arrives, and only if it is
                        // not subscribed already, so messages are not delivered twice.
                        if (!ChatService.IsSubscribed(ClubService.MyClubInfo.ClubId))
                        {
                            ChatService.SubscribeClubChannel(OnGetMessage);   
                        }
                    });
                }
                else if (!ChatService.IsSubscribed(ClubService.MyClubInfo.ClubId))
                {
                    ChatService.SubscribeClubChannel(OnGetMessage);   
                }

                ClubInfo = ClubService.MyClubInfo;
            }
            else
            {
                // Without a club, each requested club channel is joined so that
                // OnRequestingClubJoined hears the answer. Entries of "none" are skipped.
                foreach(var id in DynamoDBService.MyUserProfile.request_club_ids)
                {
                    if (!id.Equals("none") && !ChatService.IsSubscribed(id))
                    {
                        ChatService.SubscribeChannel(id, OnRequestingClubJoined);
                    }
                }
            }
        }
        else
        {
            // Clearing the flag makes the next connected call reload the history.
            IsLoadedHistory = false;

            // Forces all club panels and status bar popups closed while the connection is down.
            bool closedPanels = GameController.Instance.CloseClubPanels(true);
            bool closedPopups = CloseStatusBarPopups(true);
        }

        // One-time check. When the preferred club id already matches the profile, or the profile
        // has no club id, the method returns here. That return also skips the user level sync for
        // this call.
        if (!isPopupShown)
        {
            if (ClubService.PerferenceClubID == DynamoDBService.MyUserProfile.club_id || string.IsNullOrEmpty(DynamoDBService.MyUserProfile.club_id))
            {
                isPopupShown = true;
                return;
            }

            // Queues the join popup only when the profile's club differs from the preferred one,
            // is not "none", and the user is not its leader.
            if (!string.Equals(ClubService.PerferenceClubID, DynamoDBService.MyUserProfile.club_id) && !string.Equals(DynamoDBService.MyUserProfile.club_id, "none") && !DynamoDBService.MyUserProfile.IsLeader)
            {
                GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.JoinClub);
            }

            // The profile's club becomes the preferred id, so a later session takes the early
            // return above.
            ClubService.SaveClubId(DynamoDBService.MyUserProfile.club_id);

            isPopupShown = true;
        }

        if (!IsUpdatedUserLevel)
        {
            // While the profile still holds one of these placeholder ids, the flag stays false and
            // the sync is retried on the next call.
            if (string.Equals(DynamoDBService.MyUserProfile.user_id, "none") || string.Equals(DynamoDBService.MyUserProfile.user_id, "UserId"))
            {
                return;
            }

            int userLevel = GameController.Instance.UserDataService.UserData.UserLevel;
            // Pushes the local level to the profile only when it differs. Example: profile "7"
            // with local level 9 sends "9".
            if(Int32.Parse(DynamoDBService.MyUserProfile.user_level) != userLevel)
            {
                DynamoDBService.MyUserProfile.user_level = userLevel.ToString();
                DynamoDBService.UpdateUserLevel();
            }

            IsUpdatedUserLevel = true;
        }
    }

    /// <summary>
    /// Dispatches one message from the club channel by type. LEAVE_CLUB, DELETE, LIKE/UNLIKE and
    /// UPDATE_CLUB return early. CHANGE_LEADER falls through to the channel check at the end.
    /// </summary>
    public void OnGetMessage(ChatInfo info)
    {
        info.Print();

        if (info.MessageType == ChatType.LEAVE_CLUB)
        {
            // The user's own leave message resets the club state and replaces ChatList with an
            // empty one. A leave message from another member is shown like an ordinary message.
            if (info.UserId.Equals(DynamoDBService.MyUserProfile.user_id))
            {
                ChatService.UnSubscribeChannel(ClubService.MyClubInfo.ClubId);

                ClubService.ClubStatus = ClubStatus.NOCLUB;
                IsLoadedHistory = false;

                ChatList = new ObservableCollection<ChatElementViewModel>();

                GameController.Instance.CloseClubPanels(false);
                CloseStatusBarPopups(true);
            }
            else
            {
                if (!IsOpenChat)
                {
                    // The unread counter only grows while the chat window is closed; DoSocial sets
                    // it back to 0 when the window opens.
                    ++SocialNotifyCount;
                }

                // ChatList must already exist here, or Add throws.
                ChatList.Add(CreateChatElement(info).SetCreateAction(() =>
                {
                    RaisePropertyChanged(() => ChatList);
                }));
            }

            return;
        }

        if (info.MessageType == ChatType.CHANGE_LEADER)
        {
            if(info.UserId == DynamoDBService.MyUserProfile.user_id)
            {
                GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ChangeLeader);

                DynamoDBService.MyUserProfile.club_position = "Leader";
            }
        }
        else if (info.MessageType == ChatType.DELETE_MESSAGE)
        {
            // Deleted messages stay in the list and are only flagged Removed, so their positions
            // do not change.
            ChatElementViewModel vm = ChatList.Where(x => x.ChatInfo.MessageId.Equals(info.MessageId)).FirstOrDefault();

            if(vm != null)
            {
                vm.Removed = true;
            }

            RaisePropertyChanged(() => ChatList);
            return;
        }
        else if (info.MessageType == ChatType.LIKE_MESSAGE || info.MessageType == ChatType.UNLIKE_MESSAGE)
        {
            ChatElementViewModel vm = ChatList.Where(x => x.ChatInfo.MessageId.Equals(info.MessageId)).FirstOrDefault();

            if(vm != null)
            {
                // Only the like list is copied from the incoming message; the rest of the
                // element's ChatInfo is kept.
                vm.ChatInfo.LikeList = info.LikeList;
                vm.RaisePropertyChanged(() => vm.ChatInfo);
            }
            return;
        }
        else if (info.MessageType == ChatType.UPDATE_CLUB)
        {
            // Club updates reload the profile and club instead of adding a chat line.
            UpdateSocial();
            return;
        }

        if (info.Channel.Equals(ChatService.ClubChannelName()))
        {
            if (info.UserId.Equals(DynamoDBService.MyUserProfile.user_id) && ClubService.ClubStatus == ClubStatus.YESCLUB)
            {
                // The user's own message coming back on the club channel matches the element
                // AddToChatListImmediately added, and hides its sending indicator.
                ChatElementViewModel vm = ChatList.Where(x => x.ChatInfo.MessageId == info.MessageId).FirstOrDefault();

                if(vm != null)
                {
                    vm.ShowSendingCommand.Execute(false);
                }
            }
            else
            {
                if (!IsOpenChat)
                {
                    ++SocialNotifyCount;
                }

                ChatList.Add(CreateChatElement(info).SetCreateAction(() =>
                {
                    if (IsOpenChat)
                    {
                        RaisePropertyChanged(() => ChatList);
                    }
                    else
                    {
                        // While the window is closed, the refresh waits until OnOpenedChatWindow
                        // runs. Each such message adds another handler, and nothing here removes
                        // them.
                        OnOpenedChatWindow += () => 
                        {
                            RaisePropertyChanged(() => ChatList);
                        };
                    }
                }));
            }
        }
    }

    public void UpdateSocial()
    {
        // Reloads the profile by Facebook id and then the club. When the user has a club, its
        // display name is stored under "CLUB", which DoSocial later reads.
        DynamoDBService.GetUserProfile((status, profile) => 
        {
            ClubService.GetMyClub(DynamoDBService.MyUserProfile, (cs) =>
            {
                if(cs == ClubStatus.YESCLUB)
                {
                    ClubService.SaveClubId();

                    PlayerPrefs.SetString("CLUB", ClubService.MyClubInfo.ClubDisplayName);
                }
            });
        }, FacebookService.FacebookId, true);
    }

    // VIEW MODEL EVENT

    private void UpdateXp(object sender = null, PropertyChangedEventArgs e = null)
    {
        // Both XP readouts are computed properties, so only notifications are raised.
        RaisePropertyChanged(() => XpBarLabelText);
        RaisePropertyChanged(() => XpBarProgress);
    }

    private void UpdateLevel(object sender = null, PropertyChangedEventArgs e = null)
    {
        ShowVipContainer = GameController.Instance.IsVIPFeatureEnabled;

        // The level config is replaced before UpdateXp runs, so the XP text and bar use the new
        // level's RequireXp.
        CurrentLevelConfig = UserDataService.CurrentLevelConfig;

        MainMenuViewModel.UpdateLevel();

        UpdateXp();
    }

    private void UpdateVipPt(object sender = null, PropertyChangedEventArgs e = null)
    {
        ShowVipContainer = GameController.Instance.IsVIPFeatureEnabled;

        // Points divided by the RequirePoints of the config found for those points. Example: 150
        // points against 300 required gives 0.5.
        VipPtBarProgress = (float)UserDataService.UserData.UserVIP_Pt / (float)UserDataService.GetVIP_LevelConfigByPoint(UserDataService.UserData.UserVIP_Pt).RequirePoints;
    }

    public void UpdateVipLevel(object sender = null, PropertyChangedEventArgs e = null)
    {
        if (CachedUserLevel < UserDataService.UserData.UserVIP_Level)
        {
            // LEVEL UP !!
        }
    }

    private void UpdateKey(object sender = null, PropertyChangedEventArgs e = null)
    {
        RaisePropertyChanged(() => KeyLabelText);
    }

    public string KeyLabelText
    {
        // Formats the current and maximum key counts, for example "3/5".
        get { return string.Format("{0}/{1}", UserDataService.UserData.UserKey, UserDataService.UserData.UserMaxKey); }
    }

    public string XpBarLabelText
    {
        // Formats XP against the current level's requirement, for example "120/400".
        get { return string.Format("{0}/{1}", UserDataService.UserData.UserXp, CurrentLevelConfig.RequireXp); }
    }

    public float XpBarProgress
    {
        // The float casts avoid integer division, which would give 0 below the requirement.
        // Example: 120 / 400 gives 0.3.
        get { return (float)UserDataService.UserData.UserXp / (float)CurrentLevelConfig.RequireXp; }
    }

    private float _VipPtBarProgress;

    public float VipPtBarProgress
    {
        set { _VipPtBarProgress = value; RaisePropertyChanged(() => VipPtBarProgress); }
        get { return _VipPtBarProgress; }
    }

    public void Init()
    {
        // Creates the list that OnGetMessage and the send commands add to.
        ChatList = new ObservableCollection<ChatElementViewModel>();

        Subscribe<ResumeGameMessage>(ResumeGame);
        Subscribe<PauseGameMessage>(PauseGame);
    }

    /// <summary>
    /// Returning to the game refreshes the profile and club.
    /// </summary>
    private void ResumeGame(ResumeGameMessage message)
    {
        UpdateSocial();
    }

    private void PauseGame(PauseGameMessage message)
    {
        // Logs only when a connection was attempted but none succeeded during the session.
        if (ChatService.TriedConnect > 0 && ChatService.ConnectedCount == 0)
        {
            OmgGoogleAnalyticsService.Instance.LogRealtimeWithEvent("Social_SessionNotConnected_RealtimeFramework", "");
        }
    }

    // Behaviors

    private bool isPopupShown = false;

    public void SetPanelDepth(int panelDepth, bool showPanelMask = false)
    {
        this.PanelDepth = panelDepth;
        this.ShowPanelMask = showPanelMask;
    }

    /// <summary>
    /// Toggles the shared outfit popup. ShareOutfitInfo is replaced even when the call only closes
    /// the popup.
    /// </summary>
    public void ShowOutfit(string cId, ChatInfo info)
    {
        ShareOutfitInfo = info;

        if (IsShowOutfit)
        {
            // Without forcing, CloseStatusBarPopups closes an open boutique popup before the
            // outfit popup.
            CloseStatusBarPopups();
        }
        else
        {
            OutfitList = info.OutfitList;

            // Hides the dressing scene and records that it did so, so CloseStatusBarPopups can
            // switch the orthographic camera back on.
            if (GameController.Instance.IsOrthographicCameraRunning)
            {
                GameController.Instance.OrthographicCameraSetup.CharacterRoot.GetChild(0).gameObject.SetActive(false);
                GameController.Instance.TurnOffOrthographicCamera();
                _NeedTurnOnOrthographicCamera = true;
            }

            if (GameController.Instance.IsDialogCameraRunning)
            {
                GameController.Instance.TurnOffDialogCamera();
                _NeedTurnOnDialogCamera = true;
            }

            // A single entry is handled as an image URL rather than an outfit, so no character is
            // built. With a null _Character, closing skips character cleanup.
            if (ShareOutfitInfo.OutfitList.Count() == 1)
            {
                showImageShare();
                _Character = null;
            }
            else
            {
                // Records whether characters were showing, so closing shows them again only if
                // they were.
                ShowCaracterPreviousState = GameController.Instance.CharacterService.IsShowingChataracter;
                if (ShowCaracterPreviousState)
                {
                    GameController.Instance.CharacterService.HideCharacters();
                }
                // Int32.Parse throws if cId is not numeric.
                _Character = GameController.Instance.CharacterService.CreateOthographicCharacter(Int32.Parse(cId), DialogCharacter.DialogPosition.ShareOutfit);

                // The preview starts unequipped. The shared items are put on in
                // WearCharacterCloths, once any downloads finish.
                _Character.EquipmentController.UnequipAllItems(true);
                _Character.EquipmentController.AdjustHeelHeight();

                var updateService = GameController.Instance.OmgBundleUpdateService;
                var character = _Character;

                {
                    UserProfile profile = new UserProfile();
                    profile.wearing_list = info.OutfitList;
                    profile.face_animation_asset_path = info.FaceAnimationId;
                    profile.body_animation_asset_path = info.BodyAnimationId;

                    // A positive count means some assets are still loading. The progress view then
                    // loads them and calls WearCharacterCloths itself.
                    int stillDownloading = updateService.CheckUserProfileAssetDownload(character, profile, info.OutfitBackgroundImage);

                    if (stillDownloading > 0)
                    {
                        /// Start to download in dialog
                        ProgressViewModel.StartLoadAvatarItems(_Character, WearCharacterCloths);
                    }
                    else
                    {
                        WearCharacterCloths();
                    }

                    // Saved so CloseStatusBarPopups can restore the dialog camera depth.
                    _CameraDepth = GameController.Instance.DialogCamera.depth;
                }
            }

            ShowOutfitName = info.Name;
            ShowOutfitLevel = info.UserLevel;

            IsShowOutfit = true;
        }
    }

    public void ShowBoutique(ChatInfo info)
    {
        // Same toggle as ShowOutfit, but the boutique popup needs no camera changes.
        ShareBoutiqueInfo = info;

        if (IsShowBoutique)
        {
            CloseStatusBarPopups();
        }
        else
        {
            IsShowBoutique = true;
        }
    }

    private byte[] _imageRawData;

    public byte[] ResultImageRawData
    {
        get { return _imageRawData; }
        set 
        { 
            _imageRawData = value; 
            RaisePropertyChanged(() => ResultImageRawData); 
        }
    }


    private OrthographicCharacter _Character;

    private float _CameraDepth;

    public void WearCharacterCloths()
    {
        // Must run after the assets are available, because it equips items mapped from the shared
        // list.
        _Character.EquipmentController.EquipAllItems(_Character.GetWearCloth(ShareOutfitInfo.OutfitList));
        _Character.EquipmentController.ReloadJsonItems(CosmeticPart.All);
        _Character.EquipmentController.AdjustHeelHeight();

        GameController.Instance.TurnOnOrthographicCamera();

        if(_NeedTurnOnOrthographicCamera)
        {
            // A zoom outside 0 to 2 falls back to 0. Example: 5 becomes 0, and 2 stays 2. The
            // extra argument 1 is passed only when the dressing camera was running before.
            GameController.Instance.OrthographicCameraSetup.SetZoom((ShareOutfitInfo.ZoomLevel >= 0 && ShareOutfitInfo.ZoomLevel <= 2)  ? ShareOutfitInfo.ZoomLevel : 0, () => {}, 1);
        }
        else
        {
            GameController.Instance.OrthographicCameraSetup.SetZoom((ShareOutfitInfo.ZoomLevel >= 0 && ShareOutfitInfo.ZoomLevel <= 2)  ? ShareOutfitInfo.ZoomLevel : 0, () => {});
        }

        GameController.Instance.OrthographicCameraSetup.ChangeToShareOutfitMode();

        _Character.PlayIdleAnimation(ShareOutfitInfo.FaceAnimationId, ShareOutfitInfo.BodyAnimationId);

        // An empty background name becomes null, which clears any earlier contest background.
        ContestBgTexture = string.IsNullOrEmpty(ShareOutfitInfo.OutfitBackgroundImage) ? null : ShareOutfitInfo.OutfitBackgroundImage;
    }


    public void showImageShare()
    {
        //"show" string value control show image and hide character in Orthographic camera. Image size trasform as Stretch mode.
        ContestBgTexture = "show";
        string url = ShareOutfitInfo.OutfitList[0];
        // The load is queued on the main thread dispatcher. The returned bytes go to
        // ResultImageRawData for the view.
        UIThreadDispatcher.Instance.EnqueueOnMainThread(ContestService.LoadImageAsyncEnumerator(
            0,
            url,
            (rid, success, rawData) =>
            {
                ResultImageRawData = rawData;
            }));

    }

    private bool _NeedTurnOnOrthographicCamera;
    private bool _NeedTurnOnDialogCamera;

    public ChatInfo ShareOutfitInfo;
    public ChatInfo ShareBoutiqueInfo;

    public List<string> OutfitList = new List<string>();

    private bool DialogCameraPreviousState;
    private bool ShowCaracterPreviousState;

    public void SetStatus(StatusBarType type) {
        CurrentStatusBarType = type;
    }

    /// <summary>
    /// Closes popups in the order boutique, outfit, chat, and returns whether any was open. Without
    /// forceCloseAll, only the first open one closes. Example: with boutique and chat open, the
    /// first call closes the boutique and the second closes the chat.
    /// </summary>
    public bool CloseStatusBarPopups(bool forceCloseAll = false)
    {
        var isShow = false;

        if (IsShowBoutique)
        {
            isShow = true;
            IsShowBoutique = false;
            if (!forceCloseAll)
            {
                return isShow;
            }
        }

        if (IsShowOutfit)
        {
            isShow = true;
            IsShowOutfit = false;
            // Stops any avatar download still in progress for the outfit preview.
            ProgressViewModel.IsDownloading = false;

            if (_Character != null)
            {
                // Restores the depth saved in ShowOutfit before removing the preview character.
                GameController.Instance.DialogCamera.depth = _CameraDepth;
                GameController.Instance.CharacterService.RemoveOrthographicCharacter(_Character);
                if (ShowCaracterPreviousState)
                {
                    GameController.Instance.CharacterService.ShowCharacters(true);
                }
            }

            // Restores whichever camera ShowOutfit turned off. The dressing camera takes
            // precedence over the dialog camera. If neither was on, the orthographic camera is
            // simply turned off.
            if (_NeedTurnOnOrthographicCamera)
            {
                _NeedTurnOnOrthographicCamera = false;
                GameController.Instance.OrthographicCameraSetup.CharacterRoot.GetChild(0).gameObject.SetActive(true);
                GameController.Instance.TurnOnOrthographicCamera();
                GameController.Instance.OrthographicCameraSetup.SetupDressupCamera();
                GameController.Instance.MainMenuViewModel.DressupViewModel.ResetZoom();
            }
            else if (_NeedTurnOnDialogCamera)
            {
                _NeedTurnOnDialogCamera = false;
                GameController.Instance.TurnOnDialogCamera();
                GameController.Instance.TurnOffOrthographicCamera();
            }
            else
            {
                GameController.Instance.TurnOffOrthographicCamera();
            }

            if (!forceCloseAll)
            {
                return isShow;
            }
        }

        if (IsOpenChat)
        {
            IsOpenChat = false;
            isShow = true;
            if (!forceCloseAll)
            {
                return isShow;
            }
        }

        return isShow;
    }

    public void SwitchStatusBar(bool IsOn)
    {
        // The setter always raises a notification, so an unchanged value returns here first.
        if (IsShowStatusBar == IsOn)
        {
            return;
        }

        IsShowStatusBar = IsOn;
    }

    private void OnChatLikeClickEvent(BaseViewModel bvm)
    {
        var cevm = (ChatElementViewModel) bvm;

        // Adds or removes the user's id depending on IsLiked, sends the new state, and refreshes
        // the element.
        if (!cevm.ChatInfo.IsLiked)
        {
            cevm.ChatInfo.LikeList.Add(DynamoDBService.MyUserProfile.user_id);
        }
        else
        {
            cevm.ChatInfo.LikeList.Remove(DynamoDBService.MyUserProfile.user_id);
        }

        ChatService.SendLikeMessage(cevm.ChatInfo);
        cevm.RaisePropertyChanged(() => cevm.ChatInfo);
    }

    private void OnChatClickEvent(BaseViewModel bvm)
    {
        var cevm = (ChatElementViewModel) bvm;

        if (cevm.ChatInfo.MessageType == ChatType.OUTFIT_MESSAGE)
        {
            // Outfit previews open only when the version controller allows outfit sharing. Other
            // message types are ignored.
            if (!this.VersionController.ShareOutfitEnabled)
                return;
            ShowOutfit(cevm.ChatInfo.CharacterId, cevm.ChatInfo);
        }
        else if (cevm.ChatInfo.MessageType == ChatType.BOUTIQUE_MESSAGE)
        {
            ShowBoutique(cevm.ChatInfo);
        }
    }

    private void OnChatDeleteClickEvent(BaseViewModel bvm)
    {
        var cevm = (ChatElementViewModel) bvm;
        // Only sends the delete. The element is flagged Removed when a DELETE_MESSAGE with its id
        // reaches OnGetMessage.
        ChatService.SendDeleteMessage(cevm.ChatInfo);
    }

    /// <summary>
    /// Every chat element, whether from history, incoming or sent, is wired to this view model's
    /// like, delete and click handlers.
    /// </summary>
    private ChatElementViewModel CreateChatElement(ChatInfo info)
    {
        var ret = new ChatElementViewModel();
        ret.ChatInfo = info;
        ret.OnChatLikeClickEvent += OnChatLikeClickEvent;
        ret.OnChatDeleteClickEvent += OnChatDeleteClickEvent;
        ret.OnChatClickEvent += OnChatClickEvent;
        ret.StatusBarViewModel = this;
        return ret;
    }

    public void SetShareBoutiqueBtn(bool enable)
    {
        // Outside a club, or when social is not allowed, the button keeps its previous state.
        if (ClubService.HasClub && CanEnableSocial)
        {
            ShareBoutiqueEnabled = enable;
        }
    }

    //Event relative behaviors

    public ICommand ShowVIPCommand
    {
        get
        {
            // A new command object is built on every get.
            return new MvxCommand(() =>
                {
                    ShowVIPPanel();
                });
        }
    }

    public void ShowVIPPanel(VIPLevelConfig vipLevelConfig = null)
    {
        if (vipLevelConfig != null)
        {
            var vm = new VIPPanelViewModel(UserDataService) {
                SelectedVIPLevelConfig = vipLevelConfig
            };
        }

        // The flag stays true until the VIP panel's close callback clears it.
        GameController.Instance.IsVipPanelShowing = true;
        ShowViewModel<VIPPanelViewModel>(null, null, delegate (object temp) 
        {
            GameController.Instance.IsVipPanelShowing = false;
        });
    }

    private ICommand _ChatCloseCommand;
    public ICommand ChatCloseCommand
    {
        get 
        { 
            // The bool parameter is forceCloseAll. Execute(true) closes every popup and the chat.
            return _ChatCloseCommand ?? (_ChatCloseCommand = new MvxCommand<bool>((all) =>
                {
                    CloseStatusBarPopups(all);
                }));
        }
    }

    private ICommand _SocialCommand;
    public ICommand SocialCommand
    {
        get 
        {
            return _SocialCommand ?? (_SocialCommand = new MvxCommand(() => {
                DoSocial();
            }));
        }
    }

    private void DoSocial()
    {
        // Cheat and maintenance checks block every social action before any state changes.
        if (GameController.Instance.IsConfirmedCheat)
        {
            ShowAlert(AlertFactory.CreateCheatRestrictionAlert());

            return;
        }

        if (GameController.Instance.IsMaintain)
        {
            ShowAlert(AlertFactory.CreateCustomAlert("SOCIAL", GameController.Instance.SocialMsg));

            return;
        }

        string log = "Do Social\n";
        log += string.Format("Connection: {0}\n", ChatService.IsConnected);
        log += string.Format("ClubStatus: {0}\n", ClubService.ClubStatus);
        GameController.Instance.LogWarning(log);

        // When the main menu's SelectedIndex is 4, it first returns to the normal state.
        if (GameController.Instance.MainMenuViewModel.SelectedIndex == 4)
        {
            StateService.Instance.GoToNormalState();
        }

        if (ChatService.IsConnected && ClubService.ClubStatus == ClubStatus.NOCLUB)
        {
            // A non-empty "CLUB" value means the user had a club before. The text then says they
            // left, and the value is cleared so the message appears only once.
            string className = PlayerPrefs.GetString("CLUB");

            // Int32.Parse throws if the configured join level is not an integer.
            if (UserDataService.UserData.UserLevel < Int32.Parse(UserDataService.GetGeneralConfigValue(GeneralConfigType.SocialJoinClubLevel)))
            {
                ShowAlert(AlertFactory.CreateCustomAlert("FASHION CLUB", string.Format("UNLOCK FASHION CLUB AT LEVEL {0}.", UserDataService.GetGeneralConfigValue(GeneralConfigType.SocialJoinClubLevel))));
                return;
            }

            if (string.IsNullOrEmpty(className))
            {
                ClubContainer.Text = string.Format("Join a Fashion Club to share looks and style advice, make fashionable friends and more!");
                OmgGoogleAnalyticsService.Instance.LogScreen("SocialClubIntro");
            }
            else
            {
                ClubContainer.Text = string.Format("You're no longer in {0}", className);
                PlayerPrefs.SetString("CLUB", "");
                OmgGoogleAnalyticsService.Instance.LogScreen("SocialClubIntroKick");
            }

            ClubContainer.HasClub = false;

            ChatList = new ObservableCollection<ChatElementViewModel>();

            // Toggles the intro chat window and clears the unread counter when it opens.
            IsOpenChat = !IsOpenChat;

            if(IsOpenChat)
            {
                SocialNotifyCount = 0;
            }
        }
        else if (ChatService.IsConnected && ClubService.ClubStatus == ClubStatus.YESCLUB && IsLoadedHistory)
        {
            PlayerPrefs.SetString("CLUB", ClubService.MyClubInfo.ClubDisplayName);
            ClubContainer.HasClub = true;

            if (!ChatService.IsSubscribed(ClubService.MyClubInfo.ClubId))
            {
                ChatService.SubscribeClubChannel(OnGetMessage);   
            }

            IsOpenChat = !IsOpenChat;

            if(IsOpenChat)
            {
                SocialNotifyCount = 0;
                MainMenuViewModel.DressupViewModel.OnSocialPanelOpenned();
            }
        }
        else if (!ChatService.IsConnected || ClubService.ClubStatus == ClubStatus.DISCONNECTED)
        {
            // The first matching cause decides the code: 7001 for an unloaded profile, 7002 for a
            // disconnected club, 7003 for no connection, and 7000 otherwise. Example: a failed
            // profile with a disconnected club gives 7001.
            int error_code = 7000;
            if (DynamoDBService.ProfileStatus != LoadingStatus.SUCCESS)
            {
                error_code = 7001;
            }
            else if(ClubService.ClubStatus == ClubStatus.DISCONNECTED)
            {
                error_code = 7002;
            }
            else if(!ChatService.IsConnected)
            {
                error_code = 7003;
            }

            // Closes everything, then asks for the social service to be registered again.
            ChatCloseCommand.Execute(true);

            Setup.RegisterSocialMediaService(null, true);

            // Before any connection attempt, a waiting message is shown. After a failed attempt,
            // the error code is logged and shown.
            if(ChatService.TriedConnect == 0)
            {
                ShowAlert(AlertFactory.CreateCustomAlert("Connecting Social Network", "Please try shortly..."), () =>
                {

                });
            }
            else
            {
                OmgGoogleAnalyticsService.Instance.LogSocialWithErrorCode("Social_Error", error_code.ToString());

                ShowAlert(AlertFactory.CreateCustomAlert(string.Format("Network Issue {0}", error_code), "Can't access social features.  Please try later."), () =>
                {

                });
            }
        }

        // Any popups queued above, such as a join popup, are shown by entering the popup state.
        if (GameController.Instance.QueuePopupService.QueueCount > 0)
        {
            StateService.Instance.GoToPopupState();
        }

        RaisePropertyChanged(() => ClubContainer);
    }

    private ICommand _MysteryCommand;
    public ICommand MysteryCommand
    {
        get 
        {
            return _MysteryCommand ?? (_MysteryCommand = new MvxCommand(() => {
                DoMystery();
            }));
        }
    }

    private bool SendTenjinMysteryBoxReady;
    private void DoMystery()
    {
        MainMenuViewModel.ShowMysteryPanel(0);
    }

    private ICommand _SendMessageCommand;
    public ICommand SendMessageCommand
    {
        get 
        {
            return _SendMessageCommand ?? (_SendMessageCommand = new MvxCommand<string>(DoSendChatMessage));
        }
    }

    public void DoShareOutfit(string msg, string bgTexture, string url)
    {
        var isUsedBg = !string.IsNullOrEmpty(bgTexture);
        // A non-empty background means the outfit came from a challenge, which picks the analytics
        // event name.
        var analyticsName = isUsedBg? "Share_Outfit_from_Challenge": "Share_Outfit_from_Dressup";
        OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent(analyticsName, UserDataService.UserData.UserLevel);

        var user_character = UserDataService.GetUserCharacterByCharacterId(1);
        var pose = UserDataService.GetUserCharacterEquippedPose(user_character);
        var expression = UserDataService.GetUserCharacterEquippedExpression(user_character);
        var urlArray = new List<string>();
        urlArray.Add(url);

        // Always shares character 1. A missing expression falls back to face asset 0, and a
        // missing pose to the idle body animation.
        var chatInfo = ChatService.SendShareOutFitMessage(
            1.ToString(), 
            urlArray, 
            msg, 
            AssetSolvavoService.GetAnimationPath(expression == null ? 0 : expression.FaceAnimationAssetId), 
            AssetSolvavoService.GetAnimationPath(pose == null ? DialogCharacter.IdleBodyAnimationAssetId : pose.BodyAnimationAssetId), 
            GameController.Instance.MainMenuViewModel.DressupViewModel.ZoomLevel,
            bgTexture);

        // The returned message is unescaped, then shown at once with a sending indicator until its
        // echo arrives.
        var vm = CreateChatElement(chatInfo.UnescapeDataString());
        AddToChatListImmediately(vm);

        // Goes through DoSocial, which repeats its checks and toggles the chat window; if the chat
        // was already open, this closes it.
        GameController.Instance.StatusBarViewModel.SocialCommand.Execute (null);

    }

    private void DoSendChatMessage(string message)
    {
        // Trim throws on a null message. Blank text is not sent, but the text that is sent is not
        // trimmed.
        if (string.IsNullOrEmpty(message.Trim()))
             return;

        // Removes any character outside the listed set when one or more colons follow it. Example:
        // "hi@::" becomes "hi", while "a@b" stays unchanged.
        message = Regex.Replace(message, @"[^\w\s.!,()#$=%&*?^_-]:+", ""); 
        
        // Catches text made of nothing but removed sequences, for example "@:" becoming empty.
        if (string.IsNullOrEmpty(message))
             return;

        //do not send things not allowed in sql db
        GameController.Instance.Log("Try Send MSG: " + message);

        OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("Chat", UserDataService.UserData.UserLevel);

        // The element is added locally before any echo. OnGetMessage later finds it by MessageId
        // and hides its sending indicator.
        var vm = CreateChatElement(ChatService.SendMessage(DynamoDBService.MyUserProfile, message).UnescapeDataString());
        AddToChatListImmediately(vm);
    }

    // behavior related functions

    private void AddToChatListImmediately(ChatElementViewModel vm)
    {
        // Shows the sending indicator, refreshes the list binding, and flags the view so it can
        // reset the chat list.
        ChatList.Add(vm);
        vm.ShowSendingCommand.Execute(true);
        RaisePropertyChanged(() => ChatList);
        IsResetChatList = true;
    }

    private ICommand _InfoClickedCommand;
    public ICommand InfoClickedCommand
    {
        get 
        { 
            return _InfoClickedCommand ?? (_InfoClickedCommand = new MvxCommand<bool>(DoInfo));
        }
    }

    private void DoInfo(bool selectClubRequest = false)
    {
        if (OnOpenPopup != null)
        {
            OnOpenPopup();
        }

        // Needs MyClubInfo, so it is only meaningful while the user is in a club.
        ClubService.SelectedClubId = ClubService.MyClubInfo.ClubId;
        GameController.Instance.SelectClubRequest = selectClubRequest;
        GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ClubInfo);
        // Closes all popups and the chat before switching to the popup state that shows the queued
        // club info.
        ChatCloseCommand.Execute(true);
        StateService.Instance.GoToPopupState();
    }

    public ICommand ClubContainerButtonCommand
    {
        get
        {
            // Opens the club finder: it queues the popup, enters the popup state, then
            // force-closes the status bar popups.
            return new MvxCommand(() =>
                {
                    if (OnOpenPopup != null)
                    {
                        OnOpenPopup();
                    }

                    GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ClubFind);
                    StateService.Instance.GoToPopupState();

                    ChatCloseCommand.Execute(true);
                });
        }
    }

    private ICommand _ProfileCommand;
    public ICommand ProfileCommand
    {
        get 
        {
            return _ProfileCommand ?? (_ProfileCommand = new MvxCommand(() => {
                if (OnOpenPopup != null)
                {
                    OnOpenPopup();
                }

                GameController.Instance.MainMenuViewModel.ShowProfileCommand.Execute(null);
            }));
        }
    }

    public ICommand OutfitCloseCommand
    {
        get
        {
            return new MvxCommand(DoCloseOutfit);
        }
    }

    // The outfit popup closes as the status bar's popups do, one at a time.
    private void DoCloseOutfit()
    {
        // With a boutique popup also open, this call closes the boutique first and leaves the
        // outfit open.
        CloseStatusBarPopups();
    }

    /// <summary>
    /// Starts as an empty delegate; callers still check it for null before invoking it.
    /// </summary>
    public Action OnOpenPopup = delegate {};

    private ICommand _SnapBoutiqueCommand;
    public ICommand SnapBoutiqueCommand
    {
        get
        {
            return _SnapBoutiqueCommand ?? (_SnapBoutiqueCommand = new MvxCommand(() =>
            {
                // Only sets the decorate view's snapshot flag; the snapshot itself happens outside
                // this class.
                GameController.Instance.MainMenuViewModel.DecorateViewModel.IsSnapShot = true;
            }));
        }
    }

    private ICommand _ShareBoutiqueCommand;
    public ICommand ShareBoutiqueCommand
    {
        get
        {
            return this._ShareBoutiqueCommand ?? (this._ShareBoutiqueCommand = new MvxCommand<string>((string paths) =>
            {
                string sep = ";;";
                // Expects three paths joined by ";;", for example "a.png;;b.png;;c.png". Fewer
                // parts throw an index error, and extra parts are ignored.
                string[] pathParts = paths.Split(new string[]
                {
                    sep
                }, StringSplitOptions.None);
                string firstPath = pathParts[0];
                string secondPath = pathParts[1];
                string thirdPath = pathParts[2];
                ChatInfo chatInfo = ChatService.SendShareBoutiqueMessage(firstPath, secondPath, thirdPath);
                ChatElementViewModel vm = CreateChatElement(chatInfo.UnescapeDataString());
                AddToChatListImmediately(vm);
            }));
        }
    }

    /// <summary>
    /// Set once the club history fills ChatList, and cleared when the user leaves the club or the
    /// connection drops.
    /// </summary>
    private bool IsLoadedHistory = false;
    /// <summary>
    /// One-time flag for the profile level sync in OnClubInfoChanged.
    /// </summary>
    private bool IsUpdatedUserLevel = false;

    /// <summary>
    /// Set to the VIP level in the constructor; UpdateVipLevel compares the current VIP level
    /// against it.
    /// </summary>
    public int CachedUserLevel;

    /// <summary>
    /// Values assigned through SetStatus to pick the status bar style.
    /// </summary>
    public enum StatusBarType
    {
        None = 0,
        Normal = 1,
        White = 2,
        Half = 3,
    }
}
