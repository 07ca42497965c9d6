/*
 * View model for one club in a list, whose commands show the club, send a join request or cancel
 * one. Join and cancel first update the player's request_club_ids and reassign ClubInfo to itself
 * so bindings refresh. They then call the club service, with IsPending marking the wait; a failed
 * join rolls the list back and shows an alert. A click is passed to the OnShowClub delegate, if
 * one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using EvdaFen.Threading;

public class ClubElementViewModel : BaseViewModel
{
	///////////////////////////////////////////////////////////////////////////////
	/// PUBLIC
	///////////////////////////////////////////////////////////////////////////////

	public System.Action<ClubElementViewModel> OnShowClub = null;

	///////////////////////////////////////////////////////////////////////////////
	/// PRIVATE
	///////////////////////////////////////////////////////////////////////////////

	private ClubInfo _ClubInfo;
	private bool _IsPending;

	private ICommand _ClubClickedCommand = null;
	private ICommand _JoinClickedCommand = null;
	private ICommand _RequestingClickedCommand = null;
	
	public ClubElementViewModel(UserDataService userDataService)
	{
		this.UserDataService = userDataService;
	}

	public bool CanJoinClub
	{
		// The level threshold comes from general config as a string and must parse as an int.
		get { return UserDataService.UserData.UserLevel >= int.Parse(UserDataService.GetGeneralConfigValue(GeneralConfigType.SocialJoinClubLevel)); }
	}

	/////////////////////////////////////////////////////////////////////////
	// PROPERTY
	////////////////////////////////////////////////////////////////////////

	public ClubInfo ClubInfo
	{
		get { return _ClubInfo; }
		set { _ClubInfo = value; RaisePropertyChanged(() => ClubInfo); }
	}

	public bool IsPending
	{
		get { return _IsPending; }
		set { _IsPending = value; RaisePropertyChanged(() => IsPending); }
	}
	
	/////////////////////////////////////////////////////////////////////////
	// COMMAND
	/////////////////////////////////////////////////////////////////////////

	/// CLUB CLICK
	///////////////////////////////

	public ICommand ClubClickedCommand
	{
		get { return _ClubClickedCommand ?? (_ClubClickedCommand = new MvxCommand(DoClubClick)); }
	}

	private void DoClubClick()
	{
		if(OnShowClub != null) OnShowClub(this);
	}
	
	/// JOIN CLUB
	///////////////////////////////
	
	public ICommand JoinClickedCommand
	{
		get { return _JoinClickedCommand ?? (_JoinClickedCommand = new MvxCommand<string>(DoJoinRequest)); }
	}

	private void DoJoinRequest(string message)
	{	
		DynamoDBService.MyUserProfile.request_club_ids.Add(ClubInfo.ClubId);
		// Assigning ClubInfo to itself only raises the change notification, so the view redraws
		// with the updated request list.
		ClubInfo = ClubInfo;
		
		IsPending = true;
		this.ClubService.RequestJoinClub(DynamoDBService.MyUserProfile, ClubInfo, delegate(LoadingStatus status, UserProfile profile, string msg)
		{
			UIThreadDispatcher.Instance.EnqueueOnMainThread(delegate()
			{
				IsPending = false;

				if(status == LoadingStatus.SUCCESS)
				{
					// On success the player subscribes to the club's channel and publishes an
					// UPDATE_CLUB message to it.
					ChatService.SubscribeChannel(this.ClubInfo.ClubId, GameController.Instance.StatusBarViewModel.OnRequestingClubJoined);
					ChatService.PublishSingleMsg(this.ClubInfo.ClubId, new ChatInfo(){ MessageType = ChatType.UPDATE_CLUB});
				}
				else
				{
					// A failed join undoes the add made before the request, then shows the
					// service's message.
					DynamoDBService.MyUserProfile.request_club_ids.Remove(ClubInfo.ClubId);
					ClubInfo = ClubInfo;
					ShowAlert(AlertFactory.CreateAttentionAlert(msg));
					GameController.Instance.LogWarning("Not Joinning Club");
				}				
			});
		});		
	}
	
	/// CANCEL REQUEST
	///////////////////////////////
	
	public ICommand RequestingClickedCommand
	{
		get { return _RequestingClickedCommand ?? (_RequestingClickedCommand = new MvxCommand<string>(DoResquestCancel)); }
	}

	private void DoResquestCancel(string message)
	{
		DynamoDBService.MyUserProfile.request_club_ids.Remove(ClubInfo.ClubId);
		ClubInfo = ClubInfo;
		
		ChatService.UnSubscribeChannel(this.ClubInfo.ClubId);
		// If the id is still present, for instance because it was added twice, it is removed once
		// more.
		if(DynamoDBService.MyUserProfile.request_club_ids.Contains(ClubInfo.ClubId)) DynamoDBService.MyUserProfile.request_club_ids.Remove(ClubInfo.ClubId);

		IsPending = true;

		this.ClubService.RejectJoinClub(DynamoDBService.MyUserProfile, ClubInfo, delegate(LoadingStatus LoadingStatus, UserProfile userProfile)
		{			
			// This callback runs without the main-thread dispatcher and ignores the status. It
			// clears IsPending and publishes an UPDATE_CLUB message flagged as a rejected join.
			IsPending = false;
			ChatService.PublishSingleMsg(this.ClubInfo.ClubId, new ChatInfo(){ MessageType = ChatType.UPDATE_CLUB, IsRejectJoinClub = true});
		});
	}
}
