/*
 * Reports the coins earned while the player was away. Init builds one income row per boutique,
 * ordered by unlock level, and sums all offline boutique coins into EarnedSinceOffline. It then
 * asks the furniture service for the last seven days of earnings and fills the seven graph slots
 * and the crown positions. CollectIncomeCommand submits a high score and closes. DoClose collects
 * all offline coins only after the base close.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using SellaZo;
using SellaZo.Models.DB;
using SellaZo.Services;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Exceptions;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;
using Cirrious.MvvmCross.Binding.BindingContext;
using Object = UnityEngine.Object;

//Displays the money you earned while you're away
public class ReturningSalesReportPanelViewModel : BaseViewModel
{
	/// <summary>
	/// The seven slots run oldest to newest: slot 6 holds today and slot 0 holds six days ago.
	/// </summary>
	string[] _graphTags = new string[7];
    int[] _graphValues = new int[7];
    /// <summary>
    /// Each crown keeps -99 unless Init finds its matching day within the seven slots.
    /// </summary>
    int _silverCrown = -99;
    int _goldCrown = -99;
	private ObservableCollection<BoutiqueIncomeElementViewModel> _boutiqueIncomeList;
	int _earnedSinceOffline;
	int _BestSales;
    bool beatHistoryNewDay, beatMonthlyNewDay;
    int beatWeeklyAmount;
   
    public ReturningSalesReportPanelViewModel(UserDataService userDataService)
    {
        UserDataService = userDataService;
    }
	//Boutique Income List
	public ObservableCollection<BoutiqueIncomeElementViewModel> BoutiqueIncomeList
	{
        get{ return _boutiqueIncomeList;}
        set
        {
            _boutiqueIncomeList = value;
            RaisePropertyChanged(() => BoutiqueIncomeList);
        }
	}
	
	//The name of the max 7 day earning
	public string[] GraphTags
	{
        get{ return _graphTags;}
	}
	
	//Show Max 7day Earning from 
	public int[] GraphValues
	{
        get{ return _graphValues;}
	}
    public int SilverCrown
    {
        get { return _silverCrown; }
        set
        {
            _silverCrown = value;
            RaisePropertyChanged(() => SilverCrown);
        }
    }
    public int GoldCrown
    {
        get { return _goldCrown; }
        set
        {
            _goldCrown = value;
            RaisePropertyChanged(() => GoldCrown);
        }
    }
	//Sum of all earnings
	public int EarnedSinceOffline
	{
        get{ return _earnedSinceOffline;}
        set
        {
            _earnedSinceOffline = value;
            RaisePropertyChanged(() => EarnedSinceOffline);
        }
	}

	public int BestSales
	{
        get{ return _BestSales;}
        set
        {
            _BestSales = value;
            RaisePropertyChanged(() => BestSales);
        }
	}
	
	//Show Available Boutique List and earnings
    public void Init()
    {
		GameController.Instance.LogWarning("SalesRreport");

		// BestSales is read from the stored monthly maximum, not from the seven-day data.
		BestSales = UserConfigService.Instance.GetInt(UserConfigKey.user_sell_earn_monthly_max);
		
		Boutique[] boutiques = (
						from boutique 
						in UserDataService.BoutiqueList
						orderby boutique.UnlockLevel
						select boutique).ToArray();
		
		Dictionary<int, int> offlineSellBoutiqueCoins = GameController.Instance.FurnitureService.OfflineSellBoutiqueCoins;
		
		// Bind dynamic boutique list
		this.BoutiqueIncomeList = new ObservableCollection<BoutiqueIncomeElementViewModel>();
		
		foreach(Boutique tmpBtq in boutiques)
		{   
			// A boutique with no entry in the offline dictionary shows 0 earned.
			int earned = 0;
            if (offlineSellBoutiqueCoins.ContainsKey(tmpBtq.BoutiqueId))
            {
                earned = offlineSellBoutiqueCoins[tmpBtq.BoutiqueId];
            }
            // A row is marked locked while the user's level is below that boutique's unlock level.
            BoutiqueIncomeList.Add(new BoutiqueIncomeElementViewModel(this, tmpBtq, earned, UserDataService.UserData.UserLevel < tmpBtq.UnlockLevel));
        }
		
        int total = 0;
        // The total sums every dictionary entry, including entries for boutique ids that are not
        // in BoutiqueList.
        foreach(KeyValuePair<int, int> kp in offlineSellBoutiqueCoins)
        {
            total += kp.Value;
        }
        EarnedSinceOffline = total;

        int bestSales, crownSilver, subGoldDay;
        // The result is keyed by day offset, where 0 is today and -6 is six days ago. bestSales
        // and crownSilver come back as day offsets in the same scale.
        var last7DaysEarn = GameController.Instance.FurnitureService.GetLast7DaysEarn(total, out bestSales, out crownSilver, out beatMonthlyNewDay, out subGoldDay, out beatHistoryNewDay);
        // This is the earnings on the bestSales day. It is later submitted as the daily sales high
        // score.
        beatWeeklyAmount = last7DaysEarn[bestSales];

        DateTime tempDay = DateTime.Now;
        int j = 6;
        // i walks from 0 back to -6 while j walks from 6 down to 0. So i = 0 fills slot 6 and i =
        // -6 fills slot 0. A day missing from the dictionary leaves its slot at 0 and its tag at
        // null.
        for (int i = 0; i >= -6; i--)
        {
            if (last7DaysEarn.ContainsKey(i))
            {
                GraphValues[j] = last7DaysEarn[i];
                if (i == 0)
                {
                    GraphTags[j] = "Today";
                    // Today's stored earnings plus the uncollected offline total. For example, a
                    // stored 120 plus a total of 30 graphs as 150.
                    GraphValues[j] += total;
                }
                else
                {
                    // Past days are labelled with the short day name of tempDay.
                    GraphTags[j] = tempDay.ToString("ddd");
                }
            }
            tempDay = tempDay.AddDays(6);

            // GoldCrown takes the slot of the crownSilver day unless that offset is -30.
            // SilverCrown takes the slot of the bestSales day unless it is -99.
            if (crownSilver != -30 && crownSilver == i)
            {
                GoldCrown = j;
            }
            if (bestSales != -99 && bestSales == i)
            {
                SilverCrown = j;
            }

            j--;
        }

        SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogScreen("SalesReport");
    }

    ICommand _collectIncomeCommand;
    public ICommand CollectIncomeCommand
    {
        get
        {
            return _collectIncomeCommand = _collectIncomeCommand ?? new MvxCommand(
                _collectIncome);
        }
    }

    void _collectIncome()
    {
        // The score is submitted before closing, and closing is what collects the coins.
        GameController.Instance.OmgGooglePlayGameServices.SubmitDailySalesHighScores(beatWeeklyAmount);

        DoClose();
    }

    protected override bool DoClose()
    {
        // The base close runs first, then all offline boutique coins are collected, and the base
        // result is returned.
        bool b = base.DoClose();
		
		GameController.Instance.FurnitureService.CollectAllOfflineSellBoutiqueCoins();

        return b;
    }
	
	//Clean up
    protected override void Dispose(bool disposing)
    {
        // The requester's callback runs with null when the panel is disposed.
        if (RequestedBy != null && RequestedBy.CallBack != null)
        {
            RequestedBy.CallBack.Invoke(null);
        }

        base.Dispose(disposing);
    }
}
