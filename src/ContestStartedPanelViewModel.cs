/*
 * Presents the newest contest the player can enter: remaining time, reward values and thresholds,
 * the great-reward item image and the moodboard image. Init takes the contest and the server time
 * from the contest service; when no contest is available, it falls back to an empty Contest.
 * GoContest records the player's choice and closes the panel. Dispose reports that choice to the
 * requester's callback and, after base disposal, switches to the contest state for that contest.
 */
using UnityEngine;
using System.Windows.Input;
using System.Linq.Expressions;
using DG.Tweening;
using SellaZo.Models.DB;
using SellaZo.Services;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Plugins.Messenger;


using Cirrious.CrossCore.Platform;

public class ContestStartedPanelViewModel : BaseViewModel
{		
	/// <summary>
	/// Assigned by Init; the reward getters fall back to 0 or empty values while it is null.
	/// </summary>
	public Contest Contest;	
	public Contest ComingContest1;	
	public Contest ComingContest2;	
	public Contest ComingContest3;		 
	
	public ContestStartedPanelViewModel ( UserDataService userDataService )
	{
		UserDataService = userDataService;
	}
	
	private float _remainTime;
	private float _remainTime1;
	private float _remainTime2;
	private float _remainTime3;
	
	private string _rewardGreatTextureName ;
	private bool _showRewardGreatTextureHidden;
	
	private string _ContestImageTextureName = string.Empty;
	
	private string _ComingContestImageTextureName1 = string.Empty;
	private string _ComingContestImageTextureName2 = string.Empty;
	private string _ComingContestImageTextureName3 = string.Empty;
	
	public string ContestImageTextureName{
		get{
			return _ContestImageTextureName;
		}
		set {
			if ( _ContestImageTextureName != value ) {
				_ContestImageTextureName = value;
				this.RaisePropertyChanged( () => ContestImageTextureName );
			}
		}
	}		
	
	public string ComingContestImageTextureName1{
		get{
			return _ComingContestImageTextureName1;
		}
		set {
			if ( _ComingContestImageTextureName1 != value ) {
				_ComingContestImageTextureName1 = value;
				this.RaisePropertyChanged( () => ComingContestImageTextureName1 );
			}
		}
	}
	
	public string ComingContestImageTextureName2{
		get{
			return _ComingContestImageTextureName2;
		}
		set {
			if ( _ComingContestImageTextureName2 != value ) {
				_ComingContestImageTextureName2 = value;
				this.RaisePropertyChanged( () => ComingContestImageTextureName2 );
			}
		}
	}
	
	public string ComingContestImageTextureName3{
		get{
			return _ComingContestImageTextureName3;
		}
		set {
			if ( _ComingContestImageTextureName3 != value ) {
				_ComingContestImageTextureName3 = value;
				this.RaisePropertyChanged( () => ComingContestImageTextureName3 );
			}
		}
	}
	
	/// <summary>
	/// Set once in Init as EndTimestamp minus server time; for example, an end of 1000 with server
	/// time 400 gives 600.
	/// </summary>
	public float RemainTime{
		get{
			return _remainTime;
		}
		set {
			if ( _remainTime == value )
				return;
			_remainTime = value;
			this.RaisePropertyChanged( () => RemainTime );
		}
	}	
	
	public float RemainTime1{
		get{
			return _remainTime1;
		}
		set {
			if ( _remainTime1 == value )
				return;
			_remainTime1 = value;
			this.RaisePropertyChanged( () => RemainTime1 );
		}
	}
	
	public float RemainTime2{
		get{
			return _remainTime2;
		}
		set {
			if ( _remainTime2 == value )
				return;
			_remainTime2 = value;
			this.RaisePropertyChanged( () => RemainTime2 );
		}
	}
	
	public float RemainTime3{
		get{
			return _remainTime3;
		}
		set {
			if ( _remainTime3 == value )
				return;
			_remainTime3 = value;
			this.RaisePropertyChanged( () => RemainTime3 );
		}
	}	
	public string RewardParticipantType {	//reward
		get {	
			return Contest == null ? string.Empty : Contest.RewardParticipantType;
			}
	}
	public int RewardParticipantValue {
		// Unlike the other reward getters, this one passes the raw value through
		// GetParticipantRewardBasedOnLevel.
		get {		return Contest == null ? 0 : GameController.Instance.ContestService.GetParticipantRewardBasedOnLevel(Contest.RewardParticipantValue);}
	}
	
	public string RewardGoodType {
		get {
			if(Contest!=null)
				return Contest.RewardGoodType;
			else return string.Empty;
		}
	}
		
	public int RewardGoodValue {
		get {		return Contest == null ? 0 : Contest.RewardGoodValue;}
	}
	public int ReqKey {
		get {		return Contest == null ? 0 : Contest.ReqKey;}
	}

	
	public int BasePercentage {
		get {		return Contest == null ? 0 : Contest.BasePercent;}
	}
	public int GoodPercentage {
		get {		return Contest == null ? 0 : Contest.GoodResultPercent;}
	}
	
	public int GreatPercentage {
		get {		return Contest == null ? 0 : Contest.GreatResultPercent;}
	}
	
	//contest result		
	public  int TopLow{
		get{return Contest == null ? 0 :Contest.TopLowValue;}
	}
	
	public  int TopMid{
		get{return Contest == null ? 0 : Contest.TopMidValue;}
	}
	
	public  int TopHigh{
		get{return Contest == null ? 0 : Contest.TopHighValue;}
	}
	
	
	public  int TopLowGems{
		get{return Contest == null ? 0 : Contest.TopLowGems;}
	}
	
	public  int TopMidGems{
		get{return Contest == null ? 0 : Contest.TopMidGems;}
	}
	
	public  int TopHighGems{
		get{return Contest == null ? 0 : Contest.TopHighGems;}
	}	
	
	public string RewardItemName {
		get {
			if(Contest!=null)
				return Contest.RewardItemName;
			else return null;
		}
	}

	public string RewardGreatTextureName {
		get {
			return _rewardGreatTextureName;
		}
		set {
			if ( _rewardGreatTextureName == value )
				return;
			_rewardGreatTextureName = value;
			this.RaisePropertyChanged( () => RewardGreatTextureName );
		}
	}
	

	/// <summary>
	/// True only when the great reward is an item whose data exists but IsItemExist reports it
	/// unavailable, in which case no thumbnail is shown.
	/// </summary>
	public bool ShowRewardGreatTextureHidden {
		get {
			return _showRewardGreatTextureHidden;
		}
		set {
			if ( _showRewardGreatTextureHidden == value )
				return;
			_showRewardGreatTextureHidden = value;
			this.RaisePropertyChanged( () => ShowRewardGreatTextureHidden );
		}
	}	
	
	
	public void Init(  )
	{
		int now = GameController.Instance.ContestService.ServerTime;
		Contest ct = GameController.Instance.ContestService.NewestEnterableContest;
        
		if ( ct != null ) {
			Contest = ct;
			RemainTime = Contest.EndTimestamp - now;
			// Both are cleared first; only an item-type great reward can set them again.
			ShowRewardGreatTextureHidden = false;
			RewardGreatTextureName = null;
			
			if ( Contest.RewardGreatType == "item" ) {
				var item = UserDataService.GetItem( Contest.RewardGreatValue );
				if ( item != null ) {
					if ( GameController.Instance.OmgBundleUpdateService.IsItemExist( item ) ) {
						RewardGreatTextureName = item.Thumbnail;
					} else {
						RewardGreatTextureName = null;
						ShowRewardGreatTextureHidden = true;
					}
				}
			}
			
			// On the first view, this increments the shows-viewed statistic and records the
			// current game time truncated to an int.
			if( !Contest.IsViewed ) {
				UserDataService.UserStatLogger.TotalShowsViewed++;
				Contest.FirstViewGameTime = ( int )UserDataService.UserData.GameTime;
			}
			ContestImageTextureName = Contest.MoodboardPath;
		} else {
			// An empty Contest keeps Contest non-null, so the getters read its default values.
			Contest = new Contest();
		}
		OmgGoogleAnalyticsService.Instance.LogScreen( "ContestStartedPopup" );
	}
	
	
	/// <summary>
	/// Set only by GoContest and read in Dispose.
	/// </summary>
	private bool IsGoContest = false;
	private ICommand _goContestCommand;
	
	public ICommand GoContestCommand {
		get {
			_goContestCommand = _goContestCommand ?? new MvxCommand( GoContest );
			return _goContestCommand;
		}
	}
	
	private void GoContest()
	{
		IsGoContest = true;
		DoClose();
	}
	
	/// <summary>
	/// Order: the callback receives the go choice first, then base disposal runs, and only then
	/// does the state switch to the contest using Contest.ContestId.
	/// </summary>
	protected override void Dispose( bool disposing ) 
	{
		if ( RequestedBy != null ) {
			if ( RequestedBy.CallBack != null )
				RequestedBy.CallBack.Invoke( IsGoContest );
		}
				
		base.Dispose( disposing );
		if ( IsGoContest )
		{
			StateService.Instance.GoToContestState(Contest.ContestId, false);			
		}
	}
}
