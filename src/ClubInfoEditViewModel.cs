/*
 * Edits the current user's club name and description and lets the user leave the club. Each edit
 * is checked and filtered locally, then applied to the object returned by MyClubInfo.Clone and
 * sent with ClubService.UpdateClubInfo; the result is handled on the main thread and, on success,
 * announced to the club's chat. Going back reopens the club info popup when the panel came from
 * there, and Dispose reports this panel's state to the opener's callback.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using SellaZo.Services;
using UnityEngine;

public class ClubInfoEditViewModel : BaseNetworkViewModel
{
	#region Initial Methods

	public ClubInfoEditViewModel.Params Parameter;
	
	public class Params{
		public Params () { }

		public string PreviousState { get; set; }
	}

	private string _PreviousPopup;

	#endregion

	#region Initial Method
	
	public void Init(ClubInfoEditViewModel.Params param) {
		Parameter = param;
	}

	#endregion

	#region Command

	public ICommand UpdateClubNameCommand {
		get {
			return new MvxCommand<string>(DoUpdateClubName);
		}
		
	}
	private void DoUpdateClubName(string value) {
		// An unchanged or blank name returns at once with no request and no alert.
		if (value.Trim ().Equals (ClubService.MyClubInfo.ClubDisplayName) || 
		    string.IsNullOrEmpty (value.Trim ())) {
			return;
		}
		
		// Emoji are removed before the length check, so the limit counts the filtered text.
		value = FilterService.RemoveEmoji (value,false);
		
		if (value.Length > ClubService.CLUB_NAME_LIMIT) {
			// Raises a change notification for MyClubInfo before the alert, so bindings on it
			// re-read the stored club info.
			RaisePropertyChanged (() => ClubService.MyClubInfo);
			ShowAlert (AlertFactory.CreateAttentionAlert (string.Format ("Max {0} characters (now {1})", ClubService.CLUB_NAME_LIMIT, value.Length)), () => { }, null);
			return;
		} else if(!FilterService.IsValidString(value)) {
			ShowAlert(AlertFactory.CreateAttentionAlert(string.Format("Please try a different name!")),()=>{},null);
			return;
		}
		
		LoadStatus = LoadingStatus.LOADING;
		var tempInfo = ClubService.MyClubInfo.Clone ();
		tempInfo.ClubDisplayName = value;
		
		ClubService.UpdateClubInfo (tempInfo, (status, msg) => {
			// The service callback's work is queued onto the main thread before LoadStatus and any
			// alert are touched.
			EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() => {
				LoadStatus = status;
				if (status == LoadingStatus.SUCCESS) {
					SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent ("Update_Club_name", int.Parse (DynamoDBService.MyUserProfile.user_level));
					// On success an UPDATE_CLUB message is published to the club's chat channel;
					// any failure is reported as a taken name.
					ChatService.PublishSingleMsg (tempInfo.ClubId, new ChatInfo () { MessageType = ChatType.UPDATE_CLUB });
				} else {
					ShowAlert (AlertFactory.CreateAttentionAlert ("Club name already exist!"), null, null);
				}
			});
		});
	}

	public ICommand UpdateClubDescriptionCommand {
		get {
			return new MvxCommand<string>(DoUpdateClubDescription);
		}
	}
	private void DoUpdateClubDescription(string value) {
		// The trimmed text is compared with the stored description, but the untrimmed filtered
		// text is what gets sent; unlike the name, an empty description is allowed.
		if (value.Trim ().Equals (ClubService.MyClubInfo.ClubDescription)) {
			return;
		}
		value = FilterService.RemoveEmoji (value,false);
		if (value.Length > ClubService.CLUB_DESCRIPTION_LIMIT) {
			RaisePropertyChanged (() => ClubService.MyClubInfo);
			ShowAlert (AlertFactory.CreateAttentionAlert (string.Format ("Max {0} characters (now {1})", ClubService.CLUB_DESCRIPTION_LIMIT, value.Length)), () => { }, null);
			return;
		} else if(!FilterService.IsValidString(value)) {
			ShowAlert(AlertFactory.CreateAttentionAlert(string.Format("We can't use that. Please try something different.")),()=>{},null);
			return;
		}

		LoadStatus = LoadingStatus.LOADING;
		var tempInfo = ClubService.MyClubInfo.Clone ();
		tempInfo.ClubDescription = value;
		// The name is sent empty in a description update.
		tempInfo.ClubDisplayName = string.Empty;
		if (string.IsNullOrEmpty (value)) {
			// An empty description is sent as the text none.
			tempInfo.ClubDescription = "none";
		}
		ClubService.UpdateClubInfo (tempInfo, (status, msg) => {
			EvdaFen.Threading.UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>{
				LoadStatus = status;
				if (status == LoadingStatus.SUCCESS) {
					SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("Update_Club_Description", int.Parse (DynamoDBService.MyUserProfile.user_level));
					ChatService.PublishSingleMsg(tempInfo.ClubId, new ChatInfo () { MessageType = ChatType.UPDATE_CLUB });
				} else {
					ShowAlert(AlertFactory.CreateAttentionAlert("Cannot update info"), null, null);
				}
			});

		});
	}

	public ICommand BackClickedCommand {
		get {
			return new MvxCommand(DoBackPanel);
		}
	}
	
	private void DoBackPanel() {
		// Enum.Parse ignores case here but throws if PreviousState is not a QueuePopupState name.
		if (!string.IsNullOrEmpty(Parameter.PreviousState) && Enum.Parse(typeof(QueuePopupService.QueuePopupState), Parameter.PreviousState, true).Equals(QueuePopupService.QueuePopupState.ClubInfo)) {
			// Coming from ClubInfo, the user's own club is selected again and ClubInfo is queued,
			// and ClubInfoEdit is kept for Dispose to report.
			ClubService.SelectedClubId = ClubService.MyClubInfo.ClubId;
			_PreviousPopup = QueuePopupService.QueuePopupState.ClubInfoEdit.ToString();
			GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.ClubInfo);
		}
		DoClose();
	}

	public ICommand LeaveCommand {
		get {
			return new MvxCommand(DoLeave);
		}
	}
	
	private void DoLeave() {
		var clubId = DynamoDBService.MyUserProfile.club_id;
		// Club status is set and status bar popups are closed before the leave request is sent,
		// and DoClose runs without waiting for its result.
		ClubService.ClubStatus = ClubStatus.NOCLUB;
		GameController.Instance.StatusBarViewModel.CloseStatusBarPopups (true);
		LoadStatus = LoadingStatus.LOADING;
		ClubService.LeaveClub (DynamoDBService.MyUserProfile, (state, targetProfile) => {
			if (state == LoadingStatus.SUCCESS) {
				SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogSocialWithLevelEvent("Dismiss_Club", int.Parse (DynamoDBService.MyUserProfile.user_level));
				ChatService.SendLeaveClub(targetProfile);
				// After a successful leave the local profile is reset to no club with the Member
				// position.
				DynamoDBService.MyUserProfile.club_id = "none";
				DynamoDBService.MyUserProfile.club_position = "Member";
				StatisticsService.LogClubStatus("dismiss_club");
			}
			// LoadStatus returns to SUCCESS whether or not the leave succeeded.
			LoadStatus = LoadingStatus.SUCCESS;
		});
		DoClose ();
	}

	#endregion
	
	#region Method
	
	protected override bool DoClose() {
		// Every close shows the slot panel again and lets it be hidden.
		GameController.Instance.MainMenuViewModel.SlotPanel.IsShow = true;
		GameController.Instance.MainMenuViewModel.SlotPanel.CanHide = true;
		return Close (this);
	}

	#endregion

	#region Dispose
	
	protected override void Dispose (bool disposing)
	{
		base.Dispose (disposing);
		// A set _PreviousPopup means ClubInfo was queued, so only the callback runs; otherwise the
		// characters are shown and the callback receives null.
		if (_PreviousPopup != null) {
			RequestedBy.CallBack.Invoke(_PreviousPopup);
		} else {
			GameController.Instance.CharacterService.ShowCharacters (true);
			RequestedBy.CallBack.Invoke(null);
		}
	}

	#endregion
}
