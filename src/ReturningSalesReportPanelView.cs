/*
 * Two sales report panels share one flow. ViewDidLoad binds the collect button, the income list
 * and the earnings label, builds the sales graph once from the view model's tags, values and crown
 * values, and keeps the best-sales label in step with BestSales. They differ in the last
 * GenerateGraph argument, which is false for the returning report and true for the in-play one.
 * Only the returning view checks that its BestSales label exists.
 */
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Unity.Views;

/// <summary>
/// Sales report shown when the player returns: lists the income per item, the coins earned while away,
/// the best sales and a sales graph. Income is collected with the Collect button.
/// </summary>
[MvxUnityView("Views/UI/ReturningSalesReportPanelView")]
public class ReturningSalesReportPanelView : BaseCollectionViewController<ReturningSalesReportPanelViewModel>
{
	public UIButton CollectButton;
    public UILabel LabelCoinsEarnedSinceGone;
    public UILabel BestSales;
    public SalesGraph SalesGraphContainer; 

    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();

        var set = this.CreateBindingSet<ReturningSalesReportPanelView, ReturningSalesReportPanelViewModel>();
        set.Bind(CollectButton).To(vm => vm.CollectIncomeCommand);

        var source = new MvxCollectionViewSource(CollectionView);
        CollectionView.Source = source;
        set.Bind(source).To(vm => vm.BoutiqueIncomeList);
        set.Bind(LabelCoinsEarnedSinceGone).To(vm => vm.EarnedSinceOffline);

        set.Apply();

        // The subscription reacts only to later BestSales changes, so OnBestSalesChanged is also
        // called once at the end of loading.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.BestSales, (object s, System.ComponentModel.PropertyChangedEventArgs e) => OnBestSalesChanged()));

        // The graph is generated only here, and nothing in this view rebuilds it when the graph
        // properties change.
        SalesGraphContainer.GenerateGraph(ViewModel.GraphTags, ViewModel.GraphValues, ViewModel.SilverCrown, ViewModel.GoldCrown, false);

        OnBestSalesChanged();
    }

    private void OnBestSalesChanged()
    {
        // Unity's overloaded comparison makes an unassigned or destroyed label equal to false, and
        // the update is skipped in that case.
        if (BestSales == false)
            return;

        // The label shows only for a positive value. BestSales 12 gives "Best 12", while 0 hides
        // the label.
        BestSales.gameObject.SetActive(ViewModel.BestSales > 0);

        if (BestSales.gameObject.activeSelf)
        {
            BestSales.text = "Best " + ViewModel.BestSales;
        }
    }

    void OnBestSalesChanged(object s, System.ComponentModel.PropertyChangedEventArgs e)
    {
        OnBestSalesChanged();
    }
}

/// <summary>
/// Sales report shown during play. The flow is similar to ReturningSalesReportPanelView.
/// </summary>
[MvxUnityView("Views/UI/SalesReportPanelView")]
public class SalesReportPanelView : BaseCollectionViewController<SalesReportPanelViewModel>
{
	public UIButton CollectButton;
	public UILabel LabelCoinsEarnedSinceGone;
	public UILabel BestSales;
	public SalesGraph SalesGraphContainer;

	protected override void ViewDidLoad()
	{
		base.ViewDidLoad();

		var set = this.CreateBindingSet<SalesReportPanelView, SalesReportPanelViewModel>();
		set.Bind(CollectButton).To(vm => vm.CollectIncomeCommand);

		var source = new MvxCollectionViewSource(CollectionView);
		CollectionView.Source = source;
		set.Bind(source).To(vm => vm.BoutiqueIncomeList);
		set.Bind(LabelCoinsEarnedSinceGone).To(vm => vm.EarnedSinceOffline);

		set.Apply();

		AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.BestSales, (object s, System.ComponentModel.PropertyChangedEventArgs e) => OnBestSalesChanged()));

		SalesGraphContainer.GenerateGraph(ViewModel.GraphTags, ViewModel.GraphValues, ViewModel.SilverCrown, ViewModel.GoldCrown, true);

        OnBestSalesChanged();
	}

	private void OnBestSalesChanged()
	{
        // Same rule as the returning view, but without the check that the label exists.
        BestSales.gameObject.SetActive(ViewModel.BestSales > 0);

		if (BestSales.gameObject.activeSelf)
		{
			BestSales.text = "Best " + ViewModel.BestSales;
		}
	}
	
	/// <summary>
	/// Matches the PropertyChanged handler signature and forwards to the parameterless update.
	/// </summary>
	void OnBestSalesChanged(object s, System.ComponentModel.PropertyChangedEventArgs e)
    {
        OnBestSalesChanged();
    }
}
