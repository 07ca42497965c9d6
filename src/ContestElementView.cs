/*
 * Drives one contest cell in a collection view. Once a view model is assigned, it binds the select
 * button, the selection and final-round markers, the remaining-time label and the five cheat
 * buttons. It also sets the daily label and cheat buttons' visibility once. It then subscribes
 * weakly to ContestNowState and calls UpdateText right away. UpdateText hides every state widget,
 * resets the icon tint, and then re-enables only what the current state and tab need.
 */
using UnityEngine;
using Cirrious.MvvmCross.Binding.BindingContext;
using System.ComponentModel;
using Cirrious.CrossCore.WeakSubscription;

public class ContestElementView : BaseCollectionViewCell<ContestElementViewModel>
{
	public UISprite ImageContestType;
	public UILabel LabelTitle;
	public UISprite ImageCollect;
	public UILabel LabelRemainTime;
	public UILabel LabelEst;
	public UILabel LabelInVote;
	public UISprite ImageSelected;

	public UIButton BtnSelf;
	
	public UILabel LabelComingSoon;
	public UILabel LabelDaily;
	//Cheat button
	public UIButton BtnCheatEnter;
	public UIButton BtnCheatVote;
	public UIButton BtnCheatResult;
	public UIButton BtnResetVoting;
	public UIButton BtnResetTop10;
	
	public UISprite ImageCanEnter;
	public UISprite ImageAlreadyEntered;

	public UILabel LabelVoteReward;
	public UISprite ImageVoteReward;
	public UILabel LabelVoteKeyReward;
	public UISprite ImageVoteKeyReward;

	public UISprite ImageLocked;
	
	public UISprite ImageFinalRound;
	
	protected override void Awake ()
	{
		base.Awake ();
		
		// DelayBind defers this block until a view model is set, and every direct ViewModel read
		// below depends on that.
		this.DelayBind(()=>
			{
			const string passColor = "active";
			var set = this.CreateBindingSet<ContestElementView, ContestElementViewModel>();
			
			set.Bind(BtnSelf).To(vm => vm.SelectCommand);
			set.Bind(ImageSelected.gameObject).For(passColor).To( vm => vm.IsSelected);
			set.Bind(LabelRemainTime).To( vm => vm.RemainTime).WithConversion(Converters.ContestVoteTimerText,3);


			// All five cheat buttons send the same CheatCommand and differ only by parameter 0 to
			// 4: enter, vote, result, reset voting and reset top 10.
			set.Bind(BtnCheatEnter).To( vm => vm.CheatCommand).CommandParameter(0);
			set.Bind(BtnCheatVote).To( vm => vm.CheatCommand).CommandParameter(1);
			set.Bind(BtnCheatResult).To( vm => vm.CheatCommand).CommandParameter(2);
			set.Bind(BtnResetVoting).To( vm => vm.CheatCommand).CommandParameter(3);							
			set.Bind(BtnResetTop10).To( vm => vm.CheatCommand).CommandParameter(4);
					
			// These are read once, not bound. Later IsDailyType changes reach the label only
			// through UpdateText, and IsCheating changes never reach these buttons.
			LabelDaily.gameObject.SetActive(ViewModel.IsDailyType);
			BtnCheatEnter.gameObject.SetActive(ViewModel.IsCheating);
			BtnCheatVote.gameObject.SetActive(ViewModel.IsCheating);
			BtnCheatResult.gameObject.SetActive(ViewModel.IsCheating);
			BtnResetVoting.gameObject.SetActive(ViewModel.IsCheating);
			BtnResetTop10.gameObject.SetActive(ViewModel.IsCheating);			

			set.Bind(ImageFinalRound.gameObject).For(passColor).To(vm => vm.InVotingFinalRound);
			set.Apply();

			// Only a ContestNowState change reruns UpdateText. Other properties it reads, such as
			// CurrentTab or CanEnter, are picked up on that call.
			AddDisposable(((INotifyPropertyChanged)ViewModel).WeakSubscribe(() => ViewModel.ContestNowState, new System.EventHandler<PropertyChangedEventArgs>(UpdateText)));

			// UpdateText reads neither argument, so passing null applies the state current at bind
			// time.
			UpdateText(null, null);
            });
	}

	void UpdateText(object sender, PropertyChangedEventArgs e)
	{
		// If none of the four type flags is set, the sprite keeps its previous name.
		if(ViewModel.IsFashionType){
			ImageContestType.spriteName = "category_dresses";
		}
		else if(ViewModel.IsBoutiqueType){
			ImageContestType.spriteName = "icon_boutique_contest";
		}
        else if (ViewModel.IsMakeupType)
        {
            ImageContestType.spriteName = "icon_makeup_contest";
        }
		else if(ViewModel.IsDailyType){
			ImageContestType.spriteName = "show";
		}
			
		LabelTitle.text = ViewModel.Title;
		
		//Cheat Data
		if(ViewModel.IsCheating)
		{
			// Example: title Spring, ContestId 12 and AverageVotedCount 3.456 give "Spring(12
			// avc:3.46)".
			LabelTitle.text = ((ViewModel.Title + "(" + ViewModel.Contest.ContestId + " " + "avc:" + System.Math.Round( (double)ViewModel.Contest.AverageVotedCount,2) + ")"));
		}
		
	
		LabelDaily.gameObject.SetActive(ViewModel.IsDailyType);
		ImageSelected.gameObject.SetActive (ViewModel.IsSelected);
		
		
		// Everything state-dependent is hidden first so a reused cell drops markers from its
		// previous state.
		LabelRemainTime.gameObject.SetActive(false);
		LabelEst.gameObject.SetActive(false);
		ImageCollect.gameObject.SetActive(false);
		LabelComingSoon.gameObject.SetActive(false);
		ImageCanEnter.gameObject.SetActive(false);
		ImageAlreadyEntered.gameObject.SetActive(false);
		LabelVoteReward.gameObject.SetActive(false);
		LabelVoteKeyReward.gameObject.SetActive(false);
		ImageLocked.gameObject.SetActive(false);
		
		ImageSelected.gameObject.SetActive(ViewModel.IsSelected);
		
		// Only the type icon tint is reset on every call. Title, time and estimate colors are set
		// only for daily contests or on the Voting/Vote-tab path, and otherwise keep their
		// previous values.
		ImageContestType.color = new Color(0.2f, 0.2f, 0.2f);
		if(this.ViewModel.Contest.IsDailyContest){
			this.LabelRemainTime.color = new Color(0.4196f, 0.3412f, 0.698f);
			this.LabelEst.color = new Color(0.4196f, 0.3412f, 0.698f);
		}
		
		switch (ViewModel.ContestNowState)
		{
		// InProcess (entering) shows either the entered, can-enter or locked marker, and only on the Enter
		// tab.
		case ContestElementViewModel.ContestState.InProcess:
            LabelRemainTime.gameObject.SetActive(true);
			if(ViewModel.CurrentTab == ContestElementViewModel.ContestTabs.Enter){
				if(ViewModel.CanEnter){
					if(ViewModel.HasEntered){
						ImageAlreadyEntered.gameObject.SetActive(true);
					}else{
						ImageCanEnter.gameObject.SetActive(true);
					}
				}else{
					ImageLocked.gameObject.SetActive(true);
				}
			}
			break;
		// Reward labels appear only on the Vote tab. The key reward text is fixed at 1, and
		// VoteRewardAmount fills the other.
		case ContestElementViewModel.ContestState.Voting:
			LabelRemainTime.gameObject.SetActive(true);
			if(ViewModel.CurrentTab == ContestElementViewModel.ContestTabs.Vote){
				LabelVoteReward.gameObject.SetActive(true);
				LabelVoteReward.text = ViewModel.VoteRewardAmount.ToString();
				LabelVoteKeyReward.gameObject.SetActive(true);
				LabelVoteKeyReward.text = "1";
				// With vote reward disabled, the title, time, estimate and type icon are greyed to
				// 0.566 and the key reward label is hidden. The amount label stays shown.
				if(ViewModel.IsDisableVoteReward){
					LabelTitle.color = new Color(0.566f,0.566f,0.566f);
					LabelRemainTime.color = new Color(0.566f,0.566f,0.566f);
					LabelEst.color =  new Color(0.566f,0.566f,0.566f);
					ImageContestType.color = new Color(0.566f,0.566f,0.566f);
					LabelVoteReward.gameObject.SetActive(true);
					LabelVoteKeyReward.gameObject.SetActive(false);
				}else{
					LabelTitle.color = new Color(0f,0f,0f);
					LabelVoteReward.gameObject.SetActive(true);
					LabelVoteKeyReward.gameObject.SetActive(true);
				}
			}
            break;
		// Finished shows only the collect marker, and only when CanCollect is true.
		case ContestElementViewModel.ContestState.Finished:
			
			ImageCollect.gameObject.SetActive(ViewModel.CanCollect);
				
			break;
		// NotStart shows only the coming-soon label. The remaining-time label stays hidden.
		case ContestElementViewModel.ContestState.NotStart:
			LabelComingSoon.gameObject.SetActive(true);
			break;
		}	
	}
	
	
}
