/*
 * Drives a club details panel: it wires buttons to view-model commands, binds the member and
 * request lists, and updates labels and button visibility when watched view-model properties
 * change. ViewDidLoad sets up the subscriptions and an initial sync. ViewWillAppear hides the
 * conditional buttons, and ViewDidAppear and a successful load re-run OnClubInfoChanged to show
 * the ones that apply. Two pop-up option groups open and close through zero-duration DOTween scale
 * tweens keyed by their GameObject, so a new request can kill a pending one. Tab switches and club
 * updates close the member-option group, and tab switches and scrolling clear the edit target,
 * which closes the edit options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using DG.Tweening;
using UIKit;
using UnityEngine;

[MvxUnityView("Views/UI/ClubInfoPanelView")]
public class ClubInfoPanelView : BaseNetworkViewController<ClubInfoPanelViewModel>
{
	public UICollectionView MemberList;
	public UICollectionView RequestList;
	public UIButton BtnClose;
	public UIButton BtnBack;
	public UIButton BtnJoin;
	public UIButton BtnRequest;
	public UIButton BtnInfo;
	public UIButton BtnMemberOptionClub;
	public UIButton BtnLeaderEdit;
	public UIButton BtnLeaveClub;
	public UIButton BtnEditTitle;
	public UIButton BtnKick;
	public UIButton BtnMakeLeader;
	public UIButton BtnAccept;
	public UIButton BtnDeny;
	public UISprite ClubIcon;
	public UILabel ClubName;
	public UILabel ClubMember;
	public UILabel ClubDescription;
	public UILabel ClubId;
	public UILabel ClubPoint;
	public ToggleManager ToggleManager;
	public GameObject MemberOptionEnabler;
	public GameObject CPContainer;
	public GameObject OptionEnabler;
	public UIGrid EditGrid;
	public UIInput Input;
	public GameObject RequestingContainer;
	public UILabel RequestingCount;
	public UIPanel MemberPanel;
	public UISprite[] ExtraFrames;
	public GameObject PendingObject;
	public UILabel ListLabel;

	protected override void ViewDidLoad()
	{
		base.ViewDidLoad();
		
		// Commands and collection sources are registered on this set but take effect only at Apply
		// at the end of the method, after the initial manual sync.
		var bindingSet = this.CreateBindingSet<ClubInfoPanelView, ClubInfoPanelViewModel>();
		bindingSet.Bind(BtnBack).To (vm => vm.BackClickedCommand);
		bindingSet.Bind(BtnClose).To(vm => vm.CloseCommand);

		bindingSet.Bind(BtnInfo).To(vm => vm.ClubPointClickedCommand);
		bindingSet.Bind(BtnLeaveClub).To(vm => vm.LeaveClubCommand);

		bindingSet.Bind(BtnJoin).To(vm => vm.JoinClickedCommand);

		bindingSet.Bind(BtnRequest).To(vm => vm.RequestingClickedCommand);
		
		bindingSet.Bind(BtnLeaderEdit).To(vm => vm.ClubInfoEditCommand);
		
		bindingSet.Bind(BtnKick).To(vm => vm.KickCommand);
		bindingSet.Bind(BtnMakeLeader).To(vm => vm.MakeLeaderCommand);
			
		bindingSet.Bind(BtnAccept).To(vm => vm.AcceptCommand);
		bindingSet.Bind(BtnDeny).To(vm => vm.DenyCommand);

		// Weak subscriptions let the view model's property-change notifications drive the handlers
		// below without the view model keeping the view alive.
		ViewModel.WeakSubscribe(() => ViewModel.ClubInfoTab, (s, e) => OnClubInfoTabChanged());
		
		ViewModel.WeakSubscribe(() => ViewModel.ClubInfo, (s, e) => OnClubInfoChanged());

		ViewModel.WeakSubscribe(() => ViewModel.TargetEditProfile, (s, e) => OnTargetEditProfileChanged());

		ViewModel.WeakSubscribe(() => ViewModel.ClubRequestList, (s, e) => OnClubRequestListChanged());

		ViewModel.WeakSubscribe(() => ViewModel.IsPending, (s, e) => OnPendingChanged());
				
		// Each list gets its own collection source, and binding that source to a view-model
		// collection lets the UICollectionView build its cells from that collection.
		var collectionSourceMemberList = new MvxCollectionViewSource(MemberList);
		MemberList.Source = collectionSourceMemberList;
		bindingSet.Bind(collectionSourceMemberList).To(vm => vm.ClubMemberList);
		
		var collectionSourceRequestList = new MvxCollectionViewSource(RequestList);
		RequestList.Source = collectionSourceRequestList;
		bindingSet.Bind (collectionSourceRequestList).To (vm => vm.ClubRequestList);

		UIEventListener.Get(BtnMemberOptionClub.gameObject).onClick += OnMemberOptionButtonClicked;
		UIEventListener.Get(BtnEditTitle.gameObject).onClick += OnEditTitleButtonClicked;
		// Scrolling the member panel clears the edit target, and through the TargetEditProfile
		// subscription this hides the floating edit options instead of leaving them at an outdated
		// position.
		MemberPanel.onClipMove += p => {
			if (ViewModel.TargetEditProfile != null)
			{
				ViewModel.TargetEditProfile = null;
			}
		};
		this.ToggleManager.OnToggleButtonClick += btn =>
		{
			// The toggle item's name is compared with the MEMBER tab name, and every other toggle
			// maps to REQUEST.
			var item = ToggleManager.GetToggleItem(btn);
			ViewModel.ClubInfoTabCommand.Execute(item.Name.Equals(ClubInfoTab.MEMBER.ToString())? ClubInfoTab.MEMBER : ClubInfoTab.REQUEST);

			SetMemberOptionBtn(false);
			
			if (ViewModel.TargetEditProfile != null)
			{
				ViewModel.TargetEditProfile = null;
			}
		};
		
		// Runs the handlers once so the tab, request count and pending overlay match the view
		// model before any change notification arrives.
		OnClubInfoTabChanged();
		OnClubRequestListChanged();
		OnPendingChanged();	
		bindingSet.Apply();
	}

	private void OnPendingChanged()
	{
		PendingObject.SetActive(ViewModel.IsPending);
	}

	private void OnClubRequestListChanged()
	{
		var active = false;
		// Only requests not flagged Removed are counted, and the indicator is shown only to a
		// member with at least one. For example, 3 requests with 1 removed show "2" to a member,
		// while a non-member gets the count text but a hidden container.
		int count = ViewModel.ClubRequestList.Where(x => !x.Removed).ToList().Count;
		if (ViewModel.IsMember)
		{
			active = count > 0;
		}
		RequestingContainer.SetActive(active);
		RequestingCount.text = count.ToString();
		RequestList.Grid.Reposition();

		// The empty-list message uses the same filtered count, so a list that holds only removed
		// requests still shows it.
		if (count == 0)
		{
			ListLabel.text = " No current request";
		}
		else
		{
			ListLabel.text = string.Empty;
		}
	}

	/// <summary>
	/// Focuses the title input for the member being edited, and submitting it sends the typed text
	/// to EditTitleCommand.
	/// </summary>
	private void OnEditTitleButtonClicked(GameObject go) 
	{
		Input.selectAllTextOnFocus = true;
		Input.isSelected = true;
		// onSubmit is replaced with a fresh list on each click, so repeated clicks don't stack
		// submit handlers that would run the command several times.
		Input.onSubmit = new List<EventDelegate>();
		Input.characterLimit = DynamoDBService.MAX_MEMBER_TITLE_LIMIT;
		Input.onValidate = FilterService.RemoveEmoji;
		Input.onSubmit.Add(new EventDelegate(() =>
		{
			ViewModel.EditTitleCommand.Execute(Input.value);
		}));
	}

	/// <summary>
	/// Shows or hides the floating edit options for TargetEditProfile: edit title for any target,
	/// kick and make-leader only for a non-leader, and accept and deny never here.
	/// </summary>
	private void OnTargetEditProfileChanged()
	{
		// Killing without completing skips a pending tween's OnComplete, so a stale close cannot
		// deactivate a group that was just reopened.
		if (DOTween.IsTweening(OptionEnabler))
		{
			DOTween.Kill(OptionEnabler,false);
		}
		float scaleTo = 0;
		bool active = ViewModel.TargetEditProfile != null;
		BtnEditTitle.gameObject.SetActive(active);
		// The && short-circuits when there is no target, so Profile is read only when
		// TargetEditProfile is non-null.
		BtnKick.gameObject.SetActive (active && !ViewModel.TargetEditProfile.Profile.IsLeader);
		BtnMakeLeader.gameObject.SetActive(active && !ViewModel.TargetEditProfile.Profile.IsLeader);
		BtnAccept.gameObject.SetActive(false);
		BtnDeny.gameObject.SetActive(false);
		
		if (active)
		{
			// The options appear at the world position recorded for the tapped edit button.
			OptionEnabler.transform.position = ViewModel.TargetEditProfile.EditButtonPosition;
		}
		OptionEnabler.SetActive(ViewModel.TargetEditProfile != null);
		OptionEnabler.transform.localScale = Vector3.zero;
		scaleTo = ViewModel.TargetEditProfile == null ? 0 : 1;
		// Scale was reset to zero just above. With zero duration the tween lands on 0 or 1 at
		// once, and SetId(OptionEnabler) lets the IsTweening and Kill check at the top find it.
		OptionEnabler.transform.DOScale(scaleTo, 0).OnComplete(() =>
		{
			try {
				foreach (var frame in ExtraFrames)
				{
					// Frames are sized to the grid's children plus 20 units of padding, so 3
					// children with cellHeight 40 give (int)120 + 20 = 140.
					frame.height = ((int)(EditGrid.GetChildList().Count * EditGrid.cellHeight) + 20);
				}
				
				EditGrid.Reposition();
				// Deactivation waits for the tween to complete, and a killed tween never reaches
				// this step.
				if (scaleTo == 0)
				{
					OptionEnabler.SetActive(false);
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}).SetId(OptionEnabler);
	}

	private void OnClubInfoChanged()
	{
		// The member-option group closes first, even when ClubInfo is null and nothing else is
		// refreshed.
		SetMemberOptionBtn(false);
		if (ViewModel.ClubInfo == null)
		{
			return;
		}
		ClubName.text = ViewModel.ClubInfo.ClubDisplayName;
		ClubMember.text = string.Format("{0}/{1}", ViewModel.ClubInfo.ClubMember, ViewModel.ClubInfo.ClubMaxMember);
		ClubDescription.text = ViewModel.ClubInfo.ClubDescription;
		ClubId.text = string.Format("Club ID:{0}", ViewModel.ClubInfo.ClubId);
		ClubPoint.text = ViewModel.ClubInfo.ClubPoint;
		// A club_id of "none" means the viewer is in no club. Join shows when no request to this
		// club is pending and Request shows when one is, and neither shows unless CanJoinClub.
		if (DynamoDBService.MyUserProfile.club_id.Equals("none"))
		{
			bool isRequested = DynamoDBService.MyUserProfile.request_club_ids.Contains(ViewModel.ClubInfo.ClubId);
			BtnJoin.gameObject.SetActive(!isRequested && ViewModel.CanJoinClub);
			BtnRequest.gameObject.SetActive(isRequested && ViewModel.CanJoinClub);
		}
		else
		{
			BtnJoin.gameObject.SetActive(false);
			BtnRequest.gameObject.SetActive(false);
		}
		
		// Member and leader buttons are switched on only for the viewer's own club, and for other
		// clubs they stay hidden as set in ViewWillAppear.
		if (ViewModel.ClubInfo.ClubId == ViewModel.ClubService.MyClubInfo.ClubId)
		{
			BtnMemberOptionClub.gameObject.SetActive(!DynamoDBService.MyUserProfile.IsLeader );
			BtnLeaderEdit.gameObject.SetActive(DynamoDBService.MyUserProfile.IsLeader);
		}
	}

	/// <summary>
	/// Hides every conditional control before the view shows, and ViewDidAppear then re-enables the
	/// applicable ones through OnClubInfoChanged.
	/// </summary>
	public override void ViewWillAppear (bool animated)
	{
		base.ViewWillAppear (animated);
		// Back is offered only when the panel was opened with a previous state to return to.
		bool backActive = !string.IsNullOrEmpty(ViewModel.Parameter.PreviousState);
		BtnBack.gameObject.SetActive(backActive);
		BtnMemberOptionClub.gameObject.SetActive(false);
		BtnLeaderEdit.gameObject.SetActive(false);
		BtnJoin.gameObject.SetActive(false);
		BtnRequest.gameObject.SetActive(false);
		OptionEnabler.gameObject.SetActive(false);		
		CPContainer.gameObject.SetActive(false);
	}

	public override void ViewDidAppear (bool animated)
	{
		base.ViewDidAppear (animated);
		OnClubInfoChanged();
	}

	protected override void OnLoadStatusChanged(LoadingStatus status)
	{
		base.OnLoadStatusChanged(status);

		// After a successful load the tab and club state are applied again, and both grids are
		// flagged to reposition on their next update because their contents may have changed.
		if (status == LoadingStatus.SUCCESS)
		{
			OnClubInfoTabChanged();
			OnClubInfoChanged();

			MemberList.Grid.repositionNow = true;
			RequestList.Grid.repositionNow = true;
		}
	}

	private void OnClubInfoTabChanged()
	{
		SetMemberOptionBtn(false);
		// The tab is selected by the enum's name, which matches the item names read in the toggle
		// handler.
		this.ToggleManager.SetOn(ViewModel.ClubInfoTab.ToString());
		if (ViewModel.ClubInfoTab == ClubInfoTab.MEMBER)
		{
			ListLabel.enabled = false;
		}
		else if (ViewModel.ClubInfoTab == ClubInfoTab.REQUEST)
		{
			ListLabel.enabled = true;
		}
	}

	private void OnMemberOptionButtonClicked (GameObject go)
	{
		// An active group closes and an inactive one opens.
		SetMemberOptionBtn(!MemberOptionEnabler.activeSelf);
	}

	/// <summary>
	/// Opens the member-option group (scale 1) or closes it (scale 0) with a zero-duration tween
	/// keyed by the GameObject, killing any pending tween first.
	/// </summary>
	private void SetMemberOptionBtn(bool enable)
	{
		if (DOTween.IsTweening(MemberOptionEnabler))
		{
			DOTween.Kill(MemberOptionEnabler,false);
		}
		float scaleTo = enable ? 1 : 0;
		// An inactive group is activated at zero scale so both directions start from a known
		// state. A close call on an already closed group activates it briefly, and OnComplete
		// deactivates it again.
		if (!MemberOptionEnabler.activeSelf)
		{
			MemberOptionEnabler.SetActive(true);
			MemberOptionEnabler.transform.localScale = Vector3.zero;
		}
		MemberOptionEnabler.transform.DOScale(scaleTo, 0).OnComplete(() =>
		{
			try {
				if (scaleTo == 0)
				{
					MemberOptionEnabler.SetActive(false);
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}).SetId(MemberOptionEnabler);
	}
}
