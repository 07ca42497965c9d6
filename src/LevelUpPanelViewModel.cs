/*
 * Shows the level-up panel for the user's current level. The constructor loads that level's config
 * and message. Init lists the visible products that unlock at exactly this level. Closing restores
 * the header bars. Disposing queues any feature popups that unlock at this level, tells the
 * special-deal service about the level-up and calls back the requester.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;

public class LevelUpPanelViewModel : BaseViewModel
{
	/// <summary>
	/// Static, so it is shared by every instance: the mystery box popup is queued at most once
	/// while this flag stays set.
	/// </summary>
	private static bool _IS_MYSTERYBOX_ENQUEUED;

	private static bool _IS_DAILY_SPECIAL_ENQUEUED;

	public LevelConfig LevelConfig { get; private set; }
	private ObservableCollection<UnlockElementViewModel> _UnlockList;
	public ObservableCollection<UnlockElementViewModel> UnlockList
	{
		get
		{
			return _UnlockList;
		}
		set
		{
			_UnlockList = value;
			RaisePropertyChanged(() => UnlockList);
		}
	}

	private string _levelUpMessage;
	public string LevelUpMessage
	{
		get
		{
			return _levelUpMessage;
		}
		set
		{
			_levelUpMessage = value;
			RaisePropertyChanged(() => LevelUpMessage);
		}
	}

	public LevelUpPanelViewModel(UserDataService userDataService)
	{
		UserDataService = userDataService;
		// The level is captured here, so Dispose later works from this level even if the user's
		// level changes afterwards.
		LevelConfig = UserDataService.GetLevelConfig(UserDataService.UserData.UserLevel);
		LevelUpMessage = LevelConfig.LevelUpMessage;
	}

	public void Init()
	{
		Product[] unlockedProducts = UserDataService.ProductList.Values.Where(
			x => x.UnlockLevel == UserDataService.UserData.UserLevel && !x.IsHidden).ToArray();
		UnlockList = new ObservableCollection<UnlockElementViewModel>();
		for (int i = 0; i < unlockedProducts.Length; i++)
		{
			Product prod = unlockedProducts[i];
			var thumbnail = (prod != null) ? prod.GetThumbnail() : string.Empty;

            // A null thumbnail marks art whose level bundle is not downloaded yet.
            if (!GameController.Instance.OmgBundleUpdateService.IsLevelBundleDownloaded(prod.UnlockLevel))
            {
                thumbnail = null;
            }

			UnlockList.Add(new UnlockElementViewModel(this, prod.Name, UserDataService.GetBrand(prod.BrandId).DisplayName,
				thumbnail));
		}

		OmgGoogleAnalyticsService.Instance.LogScreen("LevelUp");
	}

	protected override bool DoClose()
	{
		// Turns the coin/gem, XP and slot-bar header back on before the panel closes.
		Publish(new HeaderUIMessage(this) { ShowCoinGems = true, ShowXP = true, CanExpandSlotBar = true });

		return Close(this);
	}
	

	protected override void Dispose(bool disposing)
	{
		// Queues the popup only when the feature is unlocked, this panel's level equals its unlock
		// level, and it was not queued before.
		if (!GameController.Instance.IsMysteryLocked && LevelConfig.UserLevel == GameController.Instance.MysteryUnlockLevel && !_IS_MYSTERYBOX_ENQUEUED)
		{
			_IS_MYSTERYBOX_ENQUEUED = true;
			GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.MysteryBox);
		}

		if (!GameController.Instance.IsDailySpecialLocked && LevelConfig.UserLevel == GameController.Instance.DailySpecialUnlockLevel && !_IS_DAILY_SPECIAL_ENQUEUED)
		{
			_IS_DAILY_SPECIAL_ENQUEUED = true;
			GameController.Instance.QueuePopupService.EnqueuePopupState(QueuePopupService.QueuePopupState.DailySpecial);
		}

		GameController.Instance.SpecialDealService.OnLevelUp(LevelConfig.UserLevel);

		// The requester is notified with null before the base disposal runs.
		if (RequestedBy != null && RequestedBy.CallBack != null)
		{
			RequestedBy.CallBack(null);
		}

		base.Dispose(disposing);
	}
}
