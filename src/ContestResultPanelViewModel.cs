/*
 * Shows the front entry of the contest service's result popup queue and lets the player collect
 * its reward. Init reads entry 0 without removing it and uses the reward item's thumbnail only
 * when the item is available. Every path through CollectReward ends in DoClose, which removes that
 * front entry so the next popup shows the following result. On disposal, the requester's callback
 * is invoked with null.
 */
using UnityEngine;
using System.Windows.Input;
using System.Linq.Expressions;
using SellaZo.Models.DB;
using SellaZo.Services;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Plugins.Messenger;



using Cirrious.CrossCore.Platform;

public class ContestResultPanelViewModel : BaseViewModel
{
	private ContestService.ResultPopupData _ContestData;
	public ContestResultPanelViewModel ( UserDataService userDataService )
	{
		UserDataService = userDataService;
	}
	
	public ContestService.ResultPopupData ContestData{
		get{ 
			return _ContestData;
		}
	}
	
	private string _RewardItemTextureName = string.Empty;
	public string RewardItemTextureName 
	{
		get {
			return _RewardItemTextureName;
		}
		set {
			if ( _RewardItemTextureName != value ) {
				_RewardItemTextureName = value;
				this.RaisePropertyChanged( () => RewardItemTextureName );
			}
		}
	}
	
	public void Init(  )
	{
		// With an empty queue, ContestData stays null and CollectReward only closes the panel.
		if ( GameController.Instance.ContestService.ContestResultPopupDataQueue.Count > 0 ) {
			_ContestData = GameController.Instance.ContestService.ContestResultPopupDataQueue[ 0 ];
			
			if ( GameController.Instance.OmgBundleUpdateService.IsItemExist( _ContestData.RewardItem ) ) {
				RewardItemTextureName = ContestData.RewardItem.Thumbnail;
			} else {
				// A missing item gets no texture name instead of a thumbnail that cannot be
				// loaded.
				RewardItemTextureName = null;
			}
		}
		OmgGoogleAnalyticsService.Instance.LogScreen( "ContestResultPopup" );
	}
	
	private ICommand _collectRewardCommand;
	
	/// <summary>
	/// Guards against repeated taps; it is never reset, so each panel instance collects at most
	/// once.
	/// </summary>
	private bool isCollecting = false;
	
	public ICommand CollectRewardCommand {
		get {
			_collectRewardCommand = _collectRewardCommand ?? new MvxCommand( CollectReward );
			return _collectRewardCommand;
		}
	}
	
	private void CollectReward()
	{
		if(isCollecting)
			return;
		isCollecting = true;
		if ( ContestData != null ) {
			
			UserContest uc = GameController.Instance.ContestService.GetUserContest( ContestData.Contest.ContestId );
			// Rewarded == 0 marks an uncollected reward. The sound plays and the panel closes
			// before GetReward is requested, and its callback only logs the result.
			if ( uc != null && uc.Rewarded == 0 ) {
                GameController.Instance.SoundService.PlaySoundEffect( "CollectMoney", false );
				if ( ContestData.IsItemRewarded ) {
					DoClose();
				} else {
					DoClose();
				}

				GameController.Instance.ContestService.GetReward( ContestData.Contest, delegate(bool success, int code) {
					Debug.Log( "Contest " + ContestData.Contest.ContestId + " GetReward Success: " + success );
				} );
			} else {
				DoClose();
			}
		} else {
			DoClose();
		}
	}

    /// <summary>
    /// Dequeues the shown result so it is not presented again; the count check keeps an empty queue
    /// from throwing.
    /// </summary>
    protected override bool DoClose()
    {
        if (GameController.Instance.ContestService.ContestResultPopupDataQueue.Count > 0)
        {
            GameController.Instance.ContestService.ContestResultPopupDataQueue.RemoveAt(0);
        }

        return base.DoClose();
    }

	protected override void Dispose( bool disposing ) 
	{
		if ( RequestedBy != null ) {
            if( RequestedBy.CallBack !=null )
			    RequestedBy.CallBack.Invoke( null );
		}
		
		base.Dispose( disposing );
	}
}
