/*
 * Runs a rewarded-video offer that alternates between gems and coins. Init takes the reward
 * amounts from the current level config and picks gems when the RewardedAdsShown counter is even,
 * coins when it is odd. It then increments the counter and logs the popup. ShowVedioAds plays the
 * AdColony zone for that choice, logs the tap and closes the panel. On dispose, any requester
 * callback receives null.
 */
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Services.Adcolony;
using SellaZo.Models;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;
using EvdaFen;

public class SmartAdsPanelViewModel : BaseViewModel
{
    IAdColonyService adColonyService;

    /// <summary>
    /// Defaults kept when no level config exists for the user's level.
    /// </summary>
    public int RewardGemAmount = 1;

    public int RewardCoinsAmount = 10;

    bool _isGemsRewards = false;
    public bool IsGemsRewards
    {
        get
        {
            return _isGemsRewards;
        }
    }

    public SmartAdsPanelViewModel(UserDataService userDataService)
	{		
        this.UserDataService = userDataService;
    }

    public void Init()
    {

        var userConfig = UserDataService.GetLevelConfig(UserDataService.UserData.UserLevel);
        if (userConfig != null)
        {
            RewardGemAmount = userConfig.VideoGemReward;

            RewardCoinsAmount = userConfig.VideoCashReward;
        }

        // Leaves adColonyService null if no implementation is registered; ShowGemsVedio checks for
        // that.
        Cirrious.CrossCore.Mvx.TryResolve<IAdColonyService>(out adColonyService);

        var gemsZoneId = EvdaFenApplicationDetails.CurrentDetails.AdColonyInfo.V4VCGemsZoneId;
        var coinsZoneId = EvdaFenApplicationDetails.CurrentDetails.AdColonyInfo.V4VCCoinsZoneId;
        // For example, a counter of 4 gives 0, so gems are offered and the counter becomes 5; the
        // next Init then offers coins.
        var chack = UserDataService.UserStatLogger.RewardedAdsShown % 2;
        if (chack == 0)
        {
            _isGemsRewards = true;
            UserDataService.UserStatLogger.RewardedAdsShown += 1;

            Cirrious.CrossCore.Mvx.Resolve<StatisticsService>().LogAdRequestPopup("gem", 0, RewardGemAmount);
            return;
        }
        _isGemsRewards = false;
        UserDataService.UserStatLogger.RewardedAdsShown += 1;        
        Cirrious.CrossCore.Mvx.Resolve<StatisticsService>().LogAdRequestPopup("coin", RewardCoinsAmount, 0);



    }

    private ICommand _showVedioAdsCommand = null;

	public ICommand ShowVedioAdsCommand
	{
		get
		{
			return _showVedioAdsCommand ?? (_showVedioAdsCommand =
				new MvxCommand(() => {
                    ShowVedioAds();
				}));
		}
	}

    public void ShowVedioAds()
    {
		// Each branch shows the video for the zone matching the current reward type.
		if (IsGemsRewards)
		{
			ShowGemsVedio();
            Cirrious.CrossCore.Mvx.Resolve<StatisticsService>().LogAdButtonTap("gem", 0, RewardGemAmount);
		}
		else
		{
            ShowCoinsVedio();
            Cirrious.CrossCore.Mvx.Resolve<StatisticsService>().LogAdButtonTap("coin", RewardCoinsAmount, 0);
		}

        // Closes the panel whether or not a video was actually shown.
        DoClose();
    }

    /// <summary>
    /// Background music is muted before playback and unmuted if ShowV4VC returns false. An
    /// unavailable zone is only logged.
    /// </summary>
    void ShowGemsVedio()
    {
        if(adColonyService!= null)
        {
            var zoneId = EvdaFenApplicationDetails.CurrentDetails.AdColonyInfo.V4VCGemsZoneId;
			if (adColonyService.IsV4VCAvailable(zoneId))
			{
				GameController.Instance.SoundService.MuteBGM();
				var result = adColonyService.ShowV4VC(false, zoneId);
				if (!result)
				{
					GameController.Instance.SoundService.UnmuteBGM();
				}
			}
			else
			{
				Debug.LogError("Show Gems V4VC fail ");
			}
		}
    }

    void ShowCoinsVedio()
    {
		IAdColonyService _adColonyService;
		// Same flow as the gems video for the coins zone, but the service is resolved at call
		// time.
		if (Cirrious.CrossCore.Mvx.TryResolve<IAdColonyService>(out _adColonyService) && _adColonyService != null)
		{
			var zoneId = EvdaFenApplicationDetails.CurrentDetails.AdColonyInfo.V4VCCoinsZoneId;
			if (_adColonyService.IsV4VCAvailable(zoneId))
			{
				GameController.Instance.SoundService.MuteBGM();
				var result = _adColonyService.ShowV4VC(false, zoneId);
				if (!result)
				{
					GameController.Instance.SoundService.UnmuteBGM();
				}
			}
			else
			{
				Debug.LogError("Show Coins V4VC fail ");
			}
		}
    }

	protected override bool DoClose()
	{		
		return base.DoClose();
	}

	protected override void Dispose(bool disposing)
	{
        // Notifies the requester, if it supplied a callback, with null as the panel goes away.
        if(RequestedBy != null && RequestedBy.CallBack != null)
        {
            RequestedBy.CallBack(null);
        }

		base.Dispose(disposing);
	}
}
