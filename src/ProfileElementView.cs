/*
 * Shows one club member or join request from its view model. Once the view model is bound, Awake
 * wires the buttons to commands, watches Removed and Profile, and fills the labels.
 * OnProfileChanged shows member, request and option controls based on the viewer's club and leader
 * flag, shortens the status text and shows VIP info.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;
using UnityEngine;

public class ProfileElementView: BaseCollectionViewCell<ProfileElementViewModel>
{
	public UILabel StatusMessage;
	public UILabel Name;
	public UILabel Title;
	public UILabel level;
	public UILabel OnlineStatus;
	public UILabel OnlineStatus2;
	public UITexture Icon;
	public UISprite LeaderIcon;
	public UIButton BtnView;
	public UIButton BtnOption;
	public UIButton BtnAccept;
	public UIButton BtnDeny;
	public GameObject MemeberContainer;
	public GameObject RequestContainer;
	public GameObject VIPContainer;
	public UILabel VIPLevel;
	protected override void Awake()
	{
		base.Awake ();
		// Deferred until ViewModel is set, because every step below reads it.
		this.DelayBind(()=>{
						
			this.CreateBindingSet<ProfileElementView, ProfileElementViewModel>().Bind(BtnView).To(vm => vm.ViewProfileClickedCommand).Bind(BtnAccept).To(vm => vm.AcceptClickedCommand).Bind(BtnDeny).To(vm => vm.DenyClickedCommand).Apply();
			UIEventListener.Get(BtnOption.gameObject).onClick += OnEditButtonClicked;
			
			AddDisposable(ViewModel.WeakSubscribe(()=>ViewModel.Removed, (s,e)=>OnRemovedChanged()));
			AddDisposable(ViewModel.WeakSubscribe(()=>ViewModel.Profile, (s,e)=>OnProfileChanged()));
			
			// Fills the cell once now, since the subscription only reacts to later changes.
			OnProfileChanged();
		});
	}
	private void OnEditButtonClicked(GameObject go)
	{
		// Passes the option button's world position as the command parameter.
		ViewModel.EditCommand.Execute(go.transform.position);
	}
	
	private void OnRemovedChanged(){
		if (ViewModel.Removed) {
			GameObject.DestroyImmediate(this.gameObject);
		}
	}
	
	private void OnProfileChanged(){
		if (ViewModel.Profile == null) {
			return;
		}
		MemeberContainer.SetActive(!ViewModel.IsRequest);
		// Option and request controls appear only in the viewer's own club, and only for a leader.
		if(ViewModel.ClubInfo.ClubId == ViewModel.ClubService.MyClubInfo.ClubId){
			BtnOption.gameObject.SetActive(DynamoDBService.MyUserProfile.IsLeader);
			RequestContainer.SetActive(ViewModel.IsRequest && DynamoDBService.MyUserProfile.IsLeader);
		}
		else{
			BtnOption.gameObject.SetActive(false);
			RequestContainer.SetActive(false);
		}
		
		ViewModel.Profile.Print();
		ViewModel.Profile.user_display_name = ViewModel.Profile.user_display_name;
		Name.text = ViewModel.Profile.user_display_name;
		Title.text = ViewModel.Profile.club_title;
		StatusMessage.text = ViewModel.Profile.status_message;
		level.text = ViewModel.Profile.user_level; 
		OnlineStatus.text = OnlineStatus2.text = ViewModel.Profile.OnlineStatus;
		LeaderIcon.gameObject.SetActive(ViewModel.Profile.IsLeader);
		// processedText holds what the label actually fits. For example, a 30-character message
		// fitted as 20 gives extra 10, so the label shows the first 16 characters plus "...".
		int extra = ViewModel.Profile.status_message.Length - StatusMessage.processedText.Length;
		if(extra > 0){
			StatusMessage.text = StatusMessage.processedText.Substring(0, StatusMessage.processedText.Length - 4) + "...";
		}
		// vip_level is stored as a string, and the container shows only for configured levels
		// above 0.
		SellaZo.Models.DB.VIPLevelConfig VIPconfig = ViewModel.UserDataService.GetVIPLevelConfig(int.Parse(ViewModel.Profile.vip_level));
		VIPContainer.SetActive(VIPconfig.VipLevel > 0);
		VIPLevel.text = VIPconfig.DisplayName;
	}
}
