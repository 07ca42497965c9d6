/*
 * Shows the first entry of the contest-winner queue and pays a fixed coin bonus when the panel
 * closes. Init reads the queue head without removing it, or closes at once when the queue is
 * empty. DoClose grants the reward, stamps the contest with the current game time, sets the daily
 * shown flags, removes the head entry and logs the transaction. Dispose then reports back to the
 * requester with a null result.
 */
using SellaZo.Services;
using SellaZo.Models.DB;

public class ContestWinnerPanelViewModel : BaseViewModel
{
    private ContestService.ResultPopupData _ContestData;
	
	public ContestWinnerPanelViewModel(UserDataService userDataService)
	{
		this.UserDataService = userDataService;
	}
	
	public ContestService.ResultPopupData ContestData
	{
		get
		{
			return _ContestData;
		}
	}
	
	public void Init()
	{
		if(GameController.Instance.ContestService.ContestWinneropupDataQueue.Count > 0)
		{
			// The entry stays queued here and is removed only in DoClose.
			_ContestData = GameController.Instance.ContestService.ContestWinneropupDataQueue[0];
		}
		else
		{
			// With an empty queue _ContestData stays null, so DoClose skips the reward and only
			// the base close runs.
			DoClose();
		}
		OmgGoogleAnalyticsService.Instance.LogScreen("ContestWinnerPopup");
	}
	
	protected override bool DoClose()
	{
		if(_ContestData != null)
		{
			// This one amount feeds the coin grant, the statistics entry and the analytics event,
			// so all three stay in step.
			int coinReward = 200;
			this.UserDataService.EarnCoin(coinReward, TransactionPlace.CONTEST_WINNER);
            GameController.Instance.SoundService.PlaySoundEffect("CollectMoney",false);
			ContestData.Contest.FirstViewGameTime = (int)(this.UserDataService.UserData.GameTime);
			if (ContestData.Contest.IsBoutiqueContest)
			{
				ContestService.BoutiqueContestShownToday = true;
			}
			
			if (ContestData.Contest.IsFashionContest || ContestData.Contest.IsMakeupContest || ContestData.Contest.IsDailyContest)
			{
				ContestService.FashionContestShownToday = true;
			}
			
			// The count check keeps RemoveAt(0) from throwing on an empty list.
			if ( GameController.Instance.ContestService.ContestWinneropupDataQueue.Count > 0 )
			{
				GameController.Instance.ContestService.ContestWinneropupDataQueue.RemoveAt(0);
			}
			
			var statisticsService = Cirrious.CrossCore.Mvx.Resolve<StatisticsService>(); 
			statisticsService.LogTransaction(
				StatisticsService.TransactionType.coins_in,
				StatisticsService.TransactionSubType.see_winner_bonus,
				StatisticsService.TransactionSubSubType.none,
				coinReward,
				0,
				string.Empty,
				0,
				string.Empty);
			
			OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("SeeWinnerBonus", this.UserDataService.UserData.UserLevel, coinReward);
		}
		return base.DoClose();
	}
	
	protected override void Dispose(bool disposing)
	{
		if( RequestedBy != null && RequestedBy.CallBack != null )
		{
			RequestedBy.CallBack(null);
		}
		
		base.Dispose(disposing);
	}
}
