/*
 * Drives a club information panel that shows the club's members and its pending join requests, and
 * lets the player join, cancel a request, leave the club or manage members. Init decides where
 * data comes from. For another club it fetches by id, then loads members and requests. For the
 * player's own club it mirrors the cached lists held by ClubService and follows their changes.
 * MemberLoaded and RequestLoaded each record a status in StatusList, and CheckLoadFinish sets
 * LoadStatus to SUCCESS only once both have succeeded. _FromPopup, set before closing, decides
 * which popup state Dispose reports back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Threading;
using SellaZo.Services;
using UnityEngine;

/// <summary>
/// The two tabs of the panel. Which one is selected is stored back into
/// GameController.SelectClubRequest, so the panel reopens on the same tab.
/// </summary>
public enum ClubInfoTab
{
    MEMBER,
    REQUEST
}

public partial class ClubInfoPanelViewModel : BaseNetworkViewModel

{
    /// <summary>
    /// Arguments passed to Init. PreviousState must hold the name of a QueuePopupState member,
    /// because DoBackPanel parses it and OnShowViewProfile compares against it.
    /// </summary>
    public class Params
    {
        public string clubId { get; set; }

        public string PreviousState { get; set; }
    }

    public ClubInfoPanelViewModel(UserDataService userDataService)
    {
        UserDataService = userDataService;
    }

    /// <summary>
    /// Parses the configured minimum level on every read, so a config value that is not an integer
    /// makes this getter throw. Example: user level 5 with a config value of "10" gives false.
    /// </summary>
    public bool CanJoinClub
    {
        get
        {
            return UserDataService.UserData.UserLevel >= int.Parse(UserDataService.GetGeneralConfigValue(GeneralConfigType.SocialJoinClubLevel));
        }
    }

    /// <summary>
    /// True while a join or cancel request is waiting on the server.
    /// </summary>
    private bool _IsPending;

    public bool IsPending
    {
        get { return _IsPending; }
        set
        {
            _IsPending = value;
            RaisePropertyChanged(() => IsPending);
        }
    }

    private ObservableCollection<ProfileElementViewModel> _ClubMemberList = new ObservableCollection<ProfileElementViewModel>();

    public ObservableCollection<ProfileElementViewModel> ClubMemberList
    {
        get { return _ClubMemberList; }
        set
        {
            _ClubMemberList = value;
            RaisePropertyChanged(() => ClubMemberList);
        }
    }

    private ObservableCollection<ProfileElementViewModel> _ClubRequestList = new ObservableCollection<ProfileElementViewModel>();

    public ObservableCollection<ProfileElementViewModel> ClubRequestList
    {
        get { return _ClubRequestList; }
        set
        {
            _ClubRequestList = value;
            RaisePropertyChanged(() => ClubRequestList);
        }
    }

    private ClubInfoTab _ClubInfoTab;

    public ClubInfoTab ClubInfoTab
    {
        get { return _ClubInfoTab; }
        set
        {
            _ClubInfoTab = value;
            RaisePropertyChanged(() => ClubInfoTab);
        }
    }

    private ClubInfo _ClubInfo;

    public ClubInfo ClubInfo
    {
        get { return _ClubInfo; }
        set
        {
            _ClubInfo = value;
            RaisePropertyChanged(() => ClubInfo);
        }
    }

    /// <summary>
    /// The member or request row whose edit menu is open, or null when none is open. The edit
    /// commands below act on it.
    /// </summary>
    private ProfileElementViewModel _TargetEditProfile;

    public ProfileElementViewModel TargetEditProfile
    {
        get { return _TargetEditProfile; }
        set
        {
            _TargetEditProfile = value;
            RaisePropertyChanged(() => TargetEditProfile);
        }
    }

    public Params Parameter { get; set; }

    public List<ClubMemberInfo> ClubMemberInfo;

    /// <summary>
    /// Each starts as LOADING in Init. StatusList stores copies of these enum values, so later
    /// status updates change only the dictionary entries, not these fields.
    /// </summary>
    public LoadingStatus MemberStatus, RequestStatus, ProfileStatus;

    /// <summary>
    /// Keys "MemberStatus" and "RequestStatus". CheckLoadFinish needs every entry to be SUCCESS
    /// before the panel counts as loaded.
    /// </summary>
    public Dictionary<string, LoadingStatus> StatusList;

    public bool IsLeader;

    public bool IsMember;

    public void Init(Params param)
    {
        OmgGoogleAnalyticsService.Instance.LogScreen("SocialClubInfo");

        MemberStatus = RequestStatus = ProfileStatus = LoadingStatus.LOADING;
        StatusList = new Dictionary<string, LoadingStatus>
        {
            {"MemberStatus", MemberStatus},
            {"RequestStatus", RequestStatus}
        };

        // Hides the 3D characters while the panel is open. Dispose shows them again unless the
        // panel closed into another popup.
        if (GameController.Instance.CharacterService.CanSelectCharacter)
            GameController.Instance.CharacterService.HideCharacters();

        Parameter = param;

        // Membership is checked against the cached club info, while the branch below compares
        // against the user profile's club_id.
        if (Parameter.clubId.Equals(ClubService.MyClubInfo.ClubId))
        {
            IsMember = true;
            if (DynamoDBService.MyUserProfile.IsLeader)
                IsLeader = true;
        }

        // Another club is loaded from the server. Member and request loads start only after the
        // club itself arrives, because both need ClubInfo.ClubId, and MemberLoaded also writes to
        // ClubInfo.
        if (Parameter.clubId != DynamoDBService.MyUserProfile.club_id)
        {
            LoadStatus = LoadingStatus.LOADING;

            ClubService.GetClubById(param.clubId, (status, clubList) =>
            {
                try
                {
                    if (clubList.Count > 0)
                    {
                        ClubInfo = clubList[0];
                        ClubService.GetClubMemberByClubId(ClubInfo.ClubId, MemberLoaded);
                        ClubService.GetClubRequestByClubId(ClubInfo.ClubId, RequestLoaded);
                    }
                    else
                    {
                        // An empty result closes the panel once the alert is dismissed.
                        ShowAlert(AlertFactory.CreateAttentionAlert("Sorry it didn't work this time - please try again later."), () => { DoClose(); });
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                }
            });
        }
        else
        {
            // The player's own club: watch the service's cached properties so the panel refreshes
            // whenever they change, then load once from the current cache. Subscriptions are added
            // as disposables, so they end with the view model.
            AddDisposable(ClubService.WeakSubscribe(() => ClubService.MyClubInfo, (s, e) =>
            {
                ClubInfo = ClubService.MyClubInfo;
            }));

            AddDisposable(ClubService.WeakSubscribe(() => ClubService.MyClubMemberList, (s, e) =>
            {
                MemberLoaded(LoadingStatus.SUCCESS, ClubService.MyClubMemberList);
            }));

            AddDisposable(ClubService.WeakSubscribe(() => ClubService.MyClubRequestList, (s, e) =>
            {
                RequestLoaded(LoadingStatus.SUCCESS, ClubService.MyClubRequestList);
            }));

            ClubInfo = ClubService.MyClubInfo;
            MemberLoaded(LoadingStatus.SUCCESS, ClubService.MyClubMemberList);
            RequestLoaded(LoadingStatus.SUCCESS, ClubService.MyClubRequestList);
        }

        // The subscription is made before the initial assignment, so that first assignment is also
        // written back through OnClubInfoTabChanged.
        AddDisposable(this.WeakSubscribe(() => ClubInfoTab, (s, e) => { OnClubInfoTabChanged(); }));
        ClubInfoTab = GameController.Instance.SelectClubRequest ? ClubInfoTab.REQUEST : ClubInfoTab.MEMBER;
    }

    /// <summary>
    /// Callback for member lists. On FAIL it only records the failure, which keeps LoadStatus from
    /// ever becoming SUCCESS until OnLoadEvent resets the statuses. EMPTY is stored as SUCCESS so
    /// that a club with no rows still finishes loading.
    /// </summary>
    public void MemberLoaded(LoadingStatus status, List<UserProfile> profiles)
    {
        if (status == LoadingStatus.FAIL)
        {
            StatusList["MemberStatus"] = status;
            CheckLoadFinish();
            return;
        }

        // If the player appears in the list, the fresh server copy replaces the cached profile,
        // for example to pick up a changed leader role.
        var myProfile = profiles.Where(x => x.user_id == DynamoDBService.MyUserProfile.user_id).FirstOrDefault();
        if (myProfile != null)
        {
            DynamoDBService.MyUserProfile = myProfile;
        }

        GameController.Instance.LogWarning("MemberLoaded");

        StatusList["MemberStatus"] = status == LoadingStatus.EMPTY ? LoadingStatus.SUCCESS : status;

        ClubMemberList = new ObservableCollection<ProfileElementViewModel>(profiles.Select(x => CreateViewModel(x, false)));
        // The member count is stored as a string. It is written to the displayed club and, for the
        // player's own club, also to the cached club info. ClubInfo is changed in place, so its
        // change event is raised by hand.
        ClubInfo.ClubMember = ClubMemberList.Count.ToString();
        if (ClubInfo.IsMyClub)
        {
            ClubService.MyClubInfo.ClubMember = ClubMemberList.Count.ToString();
        }

        RaisePropertyChanged(() => ClubInfo);
        CheckLoadFinish();
    }

    /// <summary>
    /// Same flow as MemberLoaded for join requests, without the member count update. Rows are built
    /// with isRequest set to true.
    /// </summary>
    public void RequestLoaded(LoadingStatus status, List<UserProfile> profiles)
    {
        GameController.Instance.LogError("request loaded!");

        if (status == LoadingStatus.FAIL)
        {
            StatusList["RequestStatus"] = status;
            CheckLoadFinish();
            return;
        }

        var myProfile = profiles.Where(x => x.user_id == DynamoDBService.MyUserProfile.user_id).FirstOrDefault();
        if (myProfile != null)
        {
            DynamoDBService.MyUserProfile = myProfile;
        }

        StatusList["RequestStatus"] = status == LoadingStatus.EMPTY ? LoadingStatus.SUCCESS : status;
        GameController.Instance.LogWarning("RequestLoaded" + ": " + status);

        ClubRequestList = new ObservableCollection<ProfileElementViewModel>(profiles.Select(x => CreateViewModel(x, true)));
        CheckLoadFinish();
    }

    /// <summary>
    /// Example: Member SUCCESS and Request LOADING gives a count of 1 against 2 entries, so
    /// LoadStatus stays as it was. Any FAIL entry returns at once.
    /// </summary>
    public void CheckLoadFinish()
    {
        int LoadCnt = 0;
        foreach (var element in StatusList)
        {
            if (element.Value == LoadingStatus.FAIL)
            {
                return;
            }
            else if (element.Value == LoadingStatus.SUCCESS)
                LoadCnt++;
        }

        if (LoadCnt == StatusList.Count)
            LoadStatus = LoadingStatus.SUCCESS;
    }

    /// <summary>
    /// Clicking the row that is already selected closes its menu, and clicking another row moves
    /// the selection there.
    /// </summary>
    private void OnEditClickEvent(BaseViewModel bvm)
    {
        var pvm = (ProfileElementViewModel)bvm;

        if (TargetEditProfile == pvm)
        {
            TargetEditProfile = null;
        }
        else
        {
            TargetEditProfile = pvm;
        }
    }

    /// <summary>
    /// Called by a row before it triggers a reload, so both lists must report again before the
    /// panel counts as loaded.
    /// </summary>
    private void OnLoadEvent()
    {
        StatusList["MemberStatus"] = StatusList["RequestStatus"] = LoadStatus = LoadingStatus.LOADING;
    }

    private void OnRequestChanged()
    {
        RaisePropertyChanged(() => ClubRequestList);
    }

    /// <summary>
    /// Every row shares this panel's ClubInfo and callbacks. For request rows, club_title on the
    /// shared profile object is cleared before the row's Init runs.
    /// </summary>
    private ProfileElementViewModel CreateViewModel(UserProfile profile, bool isRequest)
    {
        ProfileElementViewModel pvm = new ProfileElementViewModel
        {
            Profile = profile,
            IsRequest = isRequest,
            ClubInfo = ClubInfo,
            OnShowViewProfile = OnShowViewProfile,
            OnEditClickEvent = OnEditClickEvent,
            OnLoadEvent = OnLoadEvent,
            OnRequestChanged = OnRequestChanged
        };

        if (isRequest)
        {
            pvm.Profile.club_title = string.Empty;
        }

        pvm.Init();

        return pvm;
    }

    private string _FromPopup;

    /// <summary>
    /// Marks where the profile view was opened from, makes sure a Profile state is queued without
    /// queuing it twice, then closes the panel. Dispose passes _FromPopup back to the caller.
    /// </summary>
    private void OnShowViewProfile()
    {
        GameController.Instance.LogError("OnShowViewProfile: " + Parameter.PreviousState);

        if (Parameter.PreviousState.Equals(QueuePopupService.QueuePopupState.ClubFind.ToString()))
        {
            _FromPopup = QueuePopupService.QueuePopupState.ClubFind.ToString();
        }
        else
        {
            _FromPopup = QueuePopupService.QueuePopupState.ClubInfo.ToString();
        }

        if (!GameController.Instance.QueuePopupService.IsPopupStateAtTop(QueuePopupService.QueuePopupState.Profile))
        {
            GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.Profile);
        }

        DoClose();
    }

    private void OnClubInfoTabChanged()
    {
        GameController.Instance.SelectClubRequest = ClubInfoTab == ClubInfoTab.REQUEST ? true : false;
    }

    #region Commanding

    public ICommand BackClickedCommand
    {
        get { return new MvxCommand(DoBackPanel); }
    }

    #region Request

    public bool CanPopChatWindow = true;

    /// <summary>
    /// Enum.Parse ignores case and throws if PreviousState is null or not a member name. Coming
    /// from ClubFind returns to ClubFind, and any other origin goes to Profile.
    /// </summary>
    private void DoBackPanel()
    {
        if (
            Enum.Parse(typeof(QueuePopupService.QueuePopupState), Parameter.PreviousState, true)
                .Equals(QueuePopupService.QueuePopupState.ClubFind))
        {
            _FromPopup = QueuePopupService.QueuePopupState.ClubInfo.ToString();
            GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ClubFind);
        }
        else
        {
            GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.Profile);
        }

        DoClose();
    }

    public ICommand ClubPointClickedCommand
    {
        get { return new MvxCommand(DoClubPoint); }
    }

    // Shows the club's points.
    private void DoClubPoint()
    {
        ShowAlert(AlertFactory.CreateCustomAlert("Club Points", ClubInfo.ClubPoint));
    }

    public ICommand LeaveClubCommand
    {
        get { return new MvxCommand(DoLeaveClub); }
    }

    /// <summary>
    /// The panel closes and the club status is set to NOCLUB before the server answers.
    /// CanPopChatWindow set to false stops Dispose from reopening chat. On success the analytics
    /// and chat notices are sent, then the cached profile is reset. On failure the player only sees
    /// an alert.
    /// </summary>
    private void DoLeaveClub()
    {
        var clubId = DynamoDBService.MyUserProfile.club_id;
        ClubService.ClubStatus = ClubStatus.NOCLUB;

        GameController.Instance.StatusBarViewModel.CloseStatusBarPopups(true);
        CanPopChatWindow = false;

        DoClose();

        ClubService.LeaveClub(DynamoDBService.MyUserProfile, (status, profile) =>
        {
            if (status == LoadingStatus.SUCCESS)
            {
                StatisticsService.LogClubMemberStatus(ClubService.MyClubInfo.ClubId, ClubService.MyClubInfo.ClubMember, ClubService.MyClubInfo.ClubMaxMember, true);
                OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("Leave_Club", int.Parse(DynamoDBService.MyUserProfile.user_level));
                ChatService.SendUpdateClubInfo();
                ChatService.SendLeaveClub(profile);

                DynamoDBService.MyUserProfile.club_id = "none";
                DynamoDBService.MyUserProfile.club_position = "Member";
            }
            else
            {
                ShowAlert(AlertFactory.CreateCustomAlert("FASHION CLUB", "Please Check Internet Connection"), null);
            }
        });
    }

    private ICommand _JoinClickedCommand;

    public ICommand JoinClickedCommand
    {
        get { return _JoinClickedCommand ?? (_JoinClickedCommand = new MvxCommand<string>(DoJoinRequest)); }
    }

    /// <summary>
    /// Adds the club to the pending request ids before the server call so the UI shows the request
    /// right away, and removes it again if the call fails. The callback is moved to the main thread
    /// before it touches UI state.
    /// </summary>
    private void DoJoinRequest(string message)
    {
        DynamoDBService.MyUserProfile.request_club_ids.Add(ClubInfo.ClubId);
        RaisePropertyChanged(() => ClubInfo);
        IsPending = true;

        ClubService.RequestJoinClub(DynamoDBService.MyUserProfile, ClubInfo, (status, profile, msg) => UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
        {
            IsPending = false;
            if (status == LoadingStatus.SUCCESS)
            {
                // Subscribes to the club's chat channel and posts UPDATE_CLUB so that the club's
                // members refresh their request lists.
                ChatService.SubscribeChannel(ClubInfo.ClubId, GameController.Instance.StatusBarViewModel.OnRequestingClubJoined);
                ChatService.PublishSingleMsg(ClubInfo.ClubId, new ChatInfo { MessageType = ChatType.UPDATE_CLUB });
            }
            else
            {
                DynamoDBService.MyUserProfile.request_club_ids.Remove(ClubInfo.ClubId);
                RaisePropertyChanged(() => ClubInfo);
                ShowAlert(AlertFactory.CreateAttentionAlert(msg));
                Debug.LogWarning("Not Joinning Club");
            }
        }));
    }

    private ICommand _RequestingClickedCommand;

    public ICommand RequestingClickedCommand
    {
        get { return _RequestingClickedCommand ?? (_RequestingClickedCommand = new MvxCommand<string>(DoResquestCancel)); }
    }

    /// <summary>
    /// Removes the pending request locally and leaves the club's channel before asking the server.
    /// The callback ignores the returned status and always posts UPDATE_CLUB with IsRejectJoinClub
    /// set.
    /// </summary>
    private void DoResquestCancel(string message)
    {
        DynamoDBService.MyUserProfile.request_club_ids.Remove(ClubInfo.ClubId);
        RaisePropertyChanged(() => ClubInfo);

        this.ChatService.UnSubscribeChannel(ClubInfo.ClubId);
        if (DynamoDBService.MyUserProfile.request_club_ids.Contains(ClubInfo.ClubId))
        {
            DynamoDBService.MyUserProfile.request_club_ids.Remove(ClubInfo.ClubId);
        }

        IsPending = true;

        ClubService.RejectJoinClub(DynamoDBService.MyUserProfile, ClubInfo, (LoadingStatus, userProfile) =>
        {
            IsPending = false;
            GameController.Instance.LogError("reject join club");
            ChatService.PublishSingleMsg(ClubInfo.ClubId, new ChatInfo { MessageType = ChatType.UPDATE_CLUB, IsRejectJoinClub = true });
        });
    }

    #endregion

    #region Edit Profile

    /// <summary>
    /// Each edit command forwards to the selected row's own command and then closes the menu.
    /// TargetEditProfile must be non-null when one of them runs.
    /// </summary>
    public ICommand EditTitleCommand
    {
        get
        {
            return new MvxCommand<string>(title =>
            {
                TargetEditProfile.EditTitleCommand.Execute(title);
                TargetEditProfile = null;
            });
        }
    }

    public ICommand KickCommand
    {
        get
        {
            return new MvxCommand(() =>
            {
                TargetEditProfile.KickCommand.Execute(null);
                TargetEditProfile = null;
            });
        }
    }

    public ICommand MakeLeaderCommand
    {
        get
        {
            return new MvxCommand(() =>
            {
                TargetEditProfile.MakeLeaderCommand.Execute(null);
                TargetEditProfile = null;
            });
        }
    }

    public ICommand AcceptCommand
    {
        get
        {
            return new MvxCommand(() =>
            {
                TargetEditProfile.AcceptClickedCommand.Execute(null);
                TargetEditProfile = null;
            });
        }
    }

    public ICommand DenyCommand
    {
        get
        {
            return new MvxCommand(() =>
            {
                TargetEditProfile.DenyClickedCommand.Execute(null);
                TargetEditProfile = null;
            });
        }
    }

    public ICommand ClubInfoEditCommand
    {
        get { return new MvxCommand(() => { DoClubInfoEdit(); }); }
    }

    public ICommand ClubInfoTabCommand
    {
        get { return new MvxCommand<ClubInfoTab>((clubInfoTab) => { ClubInfoTab = clubInfoTab; }); }
    }

    #endregion

    /// <summary>
    /// Marks the close as internal, so DoClose does not queue Profile. A Profile state already at
    /// the top is removed before ClubInfoEdit is queued, which leaves the edit screen as the next
    /// popup.
    /// </summary>
    private void DoClubInfoEdit()
    {
        _FromPopup = QueuePopupService.QueuePopupState.ClubInfo.ToString();

        if (GameController.Instance.QueuePopupService.IsPopupStateAtTop(QueuePopupService.QueuePopupState.Profile))
        {
            GameController.Instance.QueuePopupService.DequeuePopupState();
        }

        GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ClubInfoEdit);
        DoClose();
    }

    #endregion

    /// <summary>
    /// If the panel is not going on to another ClubInfo-origin flow, a Profile state is queued,
    /// without duplicates, so the player returns to the profile view.
    /// </summary>
    protected override bool DoClose()
    {
        if (_FromPopup != QueuePopupService.QueuePopupState.ClubInfo.ToString())
        {
            if (!GameController.Instance.QueuePopupService.IsPopupStateAtTop(QueuePopupService.QueuePopupState.Profile))
            {
                GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.Profile);
            }
        }

        return Close(this);
    }

    /// <summary>
    /// When _FromPopup is set, the caller gets that state back, and chat and characters are left to
    /// the next popup. Otherwise the panel is the last one in the queue: chat opens if it is
    /// connected and allowed, characters are shown again, the selected club is cleared, and the
    /// caller gets null.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (_FromPopup != null)
        {
            RequestedBy.CallBack(_FromPopup);
        }
        else
        {
            if (GameController.Instance.QueuePopupService.QueueCount == 0)
            {
                if (ChatService.IsConnected)
                    GameController.Instance.StatusBarViewModel.IsOpenChat = CanPopChatWindow && CanEnqueueCallback;
            }

            GameController.Instance.CharacterService.ShowCharacters(true);

            ClubService.SelectedClubId = string.Empty;
            RequestedBy.CallBack(null);
        }
    }
}
