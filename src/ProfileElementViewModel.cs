/*
 * Backs one club member or join-request row, exposing commands to view a profile, edit a member's
 * title, kick, promote to leader, and accept or deny a request. Each command reads the bound
 * Profile, calls a club or database service with a callback, and on success logs an analytics
 * event and publishes a club-update chat message. Hosting views are told about progress through
 * plain callbacks: OnLoadEvent before some server calls, OnRequestChanged after a request is
 * handled, and OnShowViewProfile and OnEditClickEvent for navigation. ClubInfo must be set before
 * Init runs, because Init reads its ClubId.
 */
using System;
using System.Linq;
using System.Collections;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;
using System.Windows.Input;
using EvdaFen.Threading;
using System.Collections.Generic;
using EvdaFen.IO;

public class ProfileElementViewModel : BaseViewModel
{
    /// <summary>
    /// The handler receives this view model, so it can read EditButtonPosition from it.
    /// </summary>
    public delegate void OnEditClickDelegate(BaseViewModel bvm);
    public OnEditClickDelegate OnEditClickEvent;
    public Action OnLoadEvent;
    /// <summary>
    /// Accept and deny invoke this without a null check, so it must be assigned before either
    /// command runs.
    /// </summary>
    public Action OnRequestChanged;

    private UserProfile _Profile;
    public UserProfile Profile
    {
        get { return _Profile; }
        set
        {
            _Profile = value;
            RaisePropertyChanged(() => Profile);
        }
    }
    /// <summary>
    /// Set to true once a request is accepted or denied, so the view can drop the row.
    /// </summary>
    private bool _Removed;
    public bool Removed
    {
        get { return _Removed; }
        set
        {
            _Removed = value;
            RaisePropertyChanged(() => Removed);
        }
    }

    /// <summary>
    /// Only Init sets this, and only to true.
    /// </summary>
    public bool IsCurrentClubLeader;
    public bool IsRequest;
    public ClubInfo ClubInfo;

    public Action OnShowViewProfile;
    private ICommand _ViewProfileClickedCommand;

    public Vector3 EditButtonPosition;

    private string _VIPTitle = string.Empty;
    public string VIPTitle
    {
        get {return _VIPTitle;}
        set
        {
            _VIPTitle = value;
            RaisePropertyChanged(()=>VIPTitle);
        }
    }

    /// <summary>
    /// Marks the row as seen by the club leader when the signed-in user belongs to this ClubInfo's
    /// club and is its leader. It never resets the flag to false.
    /// </summary>
    public void Init()
    {
        UserProfile user = DynamoDBService.MyUserProfile;
        if (user != null && (user.club_id == ClubInfo.ClubId) && user.IsLeader)
        {
            IsCurrentClubLeader = true;
        }
    }

    public ICommand ViewProfileClickedCommand
    {
        // The command is created on first access and reused, whereas the other command properties
        // build a new command on every get.
        get { return _ViewProfileClickedCommand ?? (_ViewProfileClickedCommand = new MvxCommand<string>(DoViewProfile)); }
    }

    private void DoViewProfile(string message)
    {
		// user_level is parsed as an int here, so a non-numeric level throws before any navigation
		// happens.
		SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("View_Others_Profile", int.Parse(Profile.user_level));
        // Only another user's profile becomes SelectedProfile. Viewing your own row leaves the
        // previous selection in place.
        if (Profile.user_id != DynamoDBService.MyUserProfile.user_id)
        {
            DynamoDBService.SelectedProfile = Profile;
        }
        if (OnShowViewProfile != null) OnShowViewProfile.Invoke();
    }

    public ICommand AcceptClickedCommand
    {
        get { return new MvxCommand(DoAccept); }
    }

    public ICommand DenyClickedCommand
    {
        get { return new MvxCommand(DoDeny); }
    }


    public ICommand EditTitleCommand
    {
        get { return new MvxCommand<string>(DoEditTitle); }
    }

    public ICommand KickCommand
    {
        get { return new MvxCommand(DoKick); }
    }

    public ICommand MakeLeaderCommand
    {
        get { return new MvxCommand(DoMakeLeader); }
    }

    /// <summary>
    /// Rejects an unchanged title, one longer than MAX_MEMBER_TITLE_LIMIT, or one the filter
    /// refuses. On rejection it re-raises Profile so the bound input shows the stored title again,
    /// then shows an alert.
    /// </summary>
    void DoEditTitle(string title)
    {
        GameController.Instance.LogWarning("DoEditTitle: " + title);
        if (Profile.club_title.Equals(title)) return;

        if (title.Length > DynamoDBService.MAX_MEMBER_TITLE_LIMIT)
        {
            RaisePropertyChanged(() => Profile);
            // If the limit were 20 and the title had 25 characters, the alert would read "Max 20
            // characters (now 25)".
            ShowAlert(AlertFactory.CreateAttentionAlert(string.Format("Max {0} characters (now {1})", DynamoDBService.MAX_MEMBER_TITLE_LIMIT, title.Length)), () => { }, null);
            return;
        }
        else if (!FilterService.IsValidString(title))
        {
            RaisePropertyChanged(() => Profile);
            ShowAlert(AlertFactory.CreateAttentionAlert("Please try a different title."), null, null);
            return;
        }

        // The title changes locally before the server call, so the view updates at once. The
        // callback does not restore the old title if the call fails.
        Profile.club_title = title;
        RaisePropertyChanged(()=> Profile);
        GameController.Instance.LogWarning("update: " + title);

        if (OnLoadEvent != null) OnLoadEvent();

        // The level is captured before the asynchronous call, so the analytics event uses the
        // value from the time of the edit.
        var user_level = Profile.user_level;
        DynamoDBService.UpdateUserTitle(Profile, (state, targetProfile) =>
        {
            GameController.Instance.LogWarning("state: " + state);
            if (state == LoadingStatus.SUCCESS)
            {
                SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("Edit_Title", int.Parse(user_level));
                ChatService.PublishSingleMsg(ClubInfo.ClubId, new ChatInfo() {MessageType = ChatType.UPDATE_CLUB });
            }
        });
    }

    /// <summary>
    /// Removes the member through LeaveClub. On success the club is told to refresh, the removed
    /// user gets a leave notice, and member counts are logged with the flag set to true.
    /// </summary>
    void DoKick()
    {
        if (OnLoadEvent != null) OnLoadEvent();
        var user_level = Profile.user_level;
        ClubService.LeaveClub(Profile, (state, targetProfile) =>
        {
            if (state == LoadingStatus.SUCCESS)
            {
                SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("Kick_User", int.Parse(user_level));
                ChatService.PublishSingleMsg(ClubInfo.ClubId, new ChatInfo() { MessageType = ChatType.UPDATE_CLUB });
                ChatService.SendLeaveClub(targetProfile);
                StatisticsService.LogClubMemberStatus(ClubInfo.ClubId, ClubInfo.ClubMember, ClubInfo.ClubMaxMember, true);
            }
        });
    }

    /// <summary>
    /// Raises the local member count as soon as JoinClub is called, before the server replies, so a
    /// second accept sees the slot as taken. A failed join lowers the count again in the callback.
    /// </summary>
    void DoAccept()
    {
		var user_level = Profile.user_level;
        // check this club is full or not, if no, then process next, if yes, then needless
        if (int.Parse(ClubService.MyClubInfo.ClubMember) < int.Parse(ClubService.MyClubInfo.ClubMaxMember))
        {
            ClubService.JoinClub(Profile, (state, targetProfile, msg) =>
            {
                // The service callback's results are applied through the main-thread dispatcher
                // before any UI or shared state is touched.
                UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    if (state == LoadingStatus.SUCCESS)
                    {
						SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("Accept_User", int.Parse(user_level));
                        // Drops the accepted user from the stored new-request ids. Remove leaves
                        // the list unchanged if the id is absent.
                        List<string> allIds = ClubService.MyClubRequestList.Select(x => x.user_id).ToList();
                        allIds.Remove(targetProfile.user_id);
                        Preferences.Instance.SetArrayList(ClubService.NEW_REQUEST_PREF_KEY, new ArrayList(allIds));

                        ChatService.PublishSingleMsg(ClubInfo.ClubId, new ChatInfo() { MessageType = ChatType.UPDATE_CLUB });
                        ChatService.SendJoinClub(targetProfile);

                        StatisticsService.LogClubMemberStatus(ClubService.MyClubInfo.ClubId, ClubService.MyClubInfo.ClubMember, ClubService.MyClubInfo.ClubMaxMember, false);
                    }
                    else
                    {
                        // reduce member number
                        ClubService.MyClubInfo.ClubMember = (Int32.Parse(ClubService.MyClubInfo.ClubMember) - 1).ToString();
                        ChatService.PublishSingleMsg(ClubInfo.ClubId, new ChatInfo() { MessageType = ChatType.UPDATE_CLUB });
                        ShowAlert(AlertFactory.CreateAttentionAlert(msg), null, null);
                    }
                });
            });

            // increase member number
            ClubService.MyClubInfo.ClubMember = (Int32.Parse(ClubService.MyClubInfo.ClubMember) + 1).ToString();
            // These run right after JoinClub is called, not in its callback, so the row disappears
            // before the outcome is known.
            Removed = true;
            OnRequestChanged();
        }
        else
        {
            ShowAlert(AlertFactory.CreateAttentionAlert("Club is full"), null, null);
        }
    }

    /// <summary>
    /// The callback runs the same steps for every state: it clears the stored request id and sends
    /// a rejection update. The row is marked removed immediately, without waiting for the reply.
    /// </summary>
    void DoDeny()
    {
		var user_level = Profile.user_level;
        ClubService.RejectJoinClub(Profile, ClubService.MyClubInfo, (state, targetProfile) =>
        {
            SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("Deline_User", int.Parse(user_level));
            List<string> allIds = ClubService.MyClubRequestList.Select(x => x.user_id).ToList();
            if (allIds.Contains(targetProfile.user_id)) allIds.Remove(targetProfile.user_id);
            Preferences.Instance.SetArrayList(ClubService.NEW_REQUEST_PREF_KEY, new ArrayList(allIds));
            
            // IsRejectJoinClub marks this club update as a rejection.
            ChatService.PublishSingleMsg(ClubInfo.ClubId, new ChatInfo() { MessageType = ChatType.UPDATE_CLUB, IsRejectJoinClub = true } );
        });
        Removed = true;
        OnRequestChanged();
    }

    /// <summary>
    /// Hands leadership from the signed-in user to this row's member. On success it announces the
    /// change and demotes the local profile. On failure it shows a retry alert and logs the service
    /// message.
    /// </summary>
    private void DoMakeLeader()
    {
        if (OnLoadEvent != null) OnLoadEvent();
		var user_level = Profile.user_level;
        ClubService.MakeLeader(DynamoDBService.MyUserProfile, Profile, (LoadingStatus, Message) =>
        {
            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
            {
                if (LoadingStatus == LoadingStatus.SUCCESS)
                {
					SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("Change_Leader", int.Parse(user_level));
                    ChatService.PublishSingleMsg(ClubInfo.ClubId, new ChatInfo() { MessageType = ChatType.UPDATE_CLUB });
                    ChatService.SendChangeLeader(Profile);
                    ShowAlert(AlertFactory.CreateCustomAlert("Leader Change!", string.Format("{0} become the new leader of {1}!", Profile.user_display_name, ClubService.MyClubInfo.ClubDisplayName) ), null, null);
                    // Only the local copy of the signed-in user's position changes here.
                    DynamoDBService.MyUserProfile.club_position = "Member";
                }
                else
                {
                    ShowAlert(AlertFactory.CreateAttentionAlert("Sorry it didn't work this time - please try again later."), null, null);
                    StatisticsService.LogSocialErrorMsg("DoMakeLeader", new string[] { Message });
                }
            });
        });
    }

    public ICommand EditCommand
    {
        get
        {
            return new MvxCommand<Vector3>(DoEdit);
        }
    }

    /// <summary>
    /// The position is stored before the event fires, so the handler can read it from the view
    /// model it receives.
    /// </summary>
    private void DoEdit(Vector3 buttonPosition)
    {
        EditButtonPosition = buttonPosition;
        if (OnEditClickEvent != null)
        {
            OnEditClickEvent(this);
        }
    }
}
