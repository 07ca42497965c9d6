/*
 * Builds the data for a sales report panel: per-boutique income, the total earned, a seven-slot
 * earnings graph with gold and silver crown markers, and the best monthly sales. Init must run
 * before the panel is shown, because it fills every bound property and also stores the score that
 * the collect command later submits. Income comes from the furniture service as a dictionary keyed
 * by boutique id, and past earnings come as a dictionary keyed by day offset. Collecting submits
 * that score and closes the panel, and disposing invokes the requester's callback with null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;
using System.Windows.Input;

public class SalesReportPanelViewModel : BaseViewModel
{
    /// <summary>
    /// Graph slots run oldest to newest: slot 6 holds today (offset 0) and slot 0 holds offset -6.
    /// </summary>
    private string[] _graphTags = new string[7];
    private int[] _graphValues = new int[7];
    /// <summary>
    /// -99 stays in a crown field when Init finds no day offset matching that crown's index.
    /// </summary>
    private int _silverCrown = -99;
    private int _goldCrown = -99;

    private ObservableCollection<BoutiqueIncomeElementViewModel> _boutiqueIncomeList;

    private int _earnedSinceOffline;
    private int _BestSales;

    bool beatHistoryNewDay = false;
    bool beatMonthlyNewDay = false;
    int beatWeeklyAmount = 0;
    
    public SalesReportPanelViewModel(UserDataService userDataService)
    {
        UserDataService = userDataService;
    }

    public ObservableCollection<BoutiqueIncomeElementViewModel> BoutiqueIncomeList
    {
        get { return _boutiqueIncomeList; }
        set
        {
            _boutiqueIncomeList = value;
            RaisePropertyChanged(() => BoutiqueIncomeList);
        }
    }

    public string[] GraphTags
    {
        get { return _graphTags; }
    }

    public int[] GraphValues
    {
        get { return _graphValues; }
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

    public int EarnedSinceOffline
    {
        get { return _earnedSinceOffline; }
        set
        {
            _earnedSinceOffline = value;
            RaisePropertyChanged(() => EarnedSinceOffline);
        }
    }

    public int BestSales
    {
        get { return _BestSales; }
        set
        {
            _BestSales = value;
            RaisePropertyChanged(() => BestSales);
        }
    }

    public void Init()
    {
        BestSales = UserConfigService.Instance.GetInt(UserConfigKey.user_sell_earn_monthly_max);

        // Sorting by unlock level fixes the row order in the income list.
        var userBoutiques =
            UserDataService.BoutiqueList.OrderBy(x => x.UnlockLevel).ToArray();

        Dictionary<int, int> userBoutiqueIncomeList =
            GameController.Instance.FurnitureService.GetBoutiqueIncome(DateTime.Now);


        BoutiqueIncomeList = new ObservableCollection<BoutiqueIncomeElementViewModel>();
        foreach (Boutique userBoutique in userBoutiques)
        {
            int amount = 0;
            // A boutique with no entry in the income dictionary is shown with an amount of zero.
            if (userBoutiqueIncomeList.ContainsKey(userBoutique.BoutiqueId))
            {
                amount = userBoutiqueIncomeList[userBoutique.BoutiqueId];
            }


            // The last argument is true while the user's level is below the boutique's unlock
            // level.
            BoutiqueIncomeList.Add(new BoutiqueIncomeElementViewModel(this, userBoutique, amount,
                UserDataService.UserData.UserLevel < userBoutique.UnlockLevel));
        }

        // This local shadows the property and sums every dictionary entry, including ids absent
        // from the boutique list.
        int EarnedSinceOffline = 0;
        foreach (var item in userBoutiqueIncomeList)
        {
            EarnedSinceOffline += item.Value;
        }

        this.EarnedSinceOffline = EarnedSinceOffline;


        int graphGold_Idx;
        int graphSilver_Idx;

        int graphBeat20_Idx;

        Dictionary<int, int> pastWeeksEarning = GameController.Instance.FurnitureService.GetLast7DaysEarn(EarnedSinceOffline, out graphSilver_Idx, out graphGold_Idx, out beatMonthlyNewDay, out graphBeat20_Idx, out beatHistoryNewDay);
        // The returned dictionary must contain the silver index as a key, or this indexer throws.
        beatWeeklyAmount = pastWeeksEarning[graphSilver_Idx];


        DateTime beginTime = DateTime.Now;
        // j mirrors i into a slot index: i = 0 gives j = 6, i = -3 gives j = 3, and i = -6 gives j
        // = 0.
        int j = 6;
        for (int i = 0; i >= -6; i--)
        {
            // When an offset is missing, its slot keeps its earlier value, which is zero or null
            // on the first call.
            if (pastWeeksEarning.ContainsKey(i))
            {
                GraphValues[j] = pastWeeksEarning[i];
                if (i == 0)
                {
                    GraphTags[j] = "Today";
                }
                else
                {
                    GraphTags[j] = beginTime.ToString("ddd");
                }
            }

            beginTime = beginTime.AddDays(6);


            // A crown stores the slot index, not the day offset: gold at offset -2 gives GoldCrown
            // = 4.
            if (graphGold_Idx != -30 && graphGold_Idx == i)
            {
                GoldCrown = j;
            }

            if (graphSilver_Idx != -99 && graphSilver_Idx == i)
            {
                SilverCrown = j;
            }


            j--;
        }

        OmgGoogleAnalyticsService.Instance.LogScreen("SalesReport");
    }

    #region Command Action

    private ICommand _collectIncomeCommand;

    public ICommand CollectIncomeCommand
    {
        // The command is created on first access and reused after that.
        get { return _collectIncomeCommand ?? (_collectIncomeCommand = new MvxCommand(_collectIncome)); }
    }

    void _collectIncome()
    {
        // Submits the amount captured in Init, so it is zero if Init never ran.
        GameController.Instance.OmgGooglePlayGameServices.SubmitDailySalesHighScores(beatWeeklyAmount);

        DoClose();
    }

    #endregion

    protected override bool DoClose()
    {
        bool result = base.DoClose();

        return result;
    }

    protected override void Dispose(bool disposing)
    {
        if (RequestedBy != null && RequestedBy.CallBack != null)
        {
            // Signals the requester with null before the base class disposes.
            RequestedBy.CallBack(null);
        }
        base.Dispose(disposing);
    }
}
