/*
 * Binds an in-app purchase panel's buttons, labels and row visibility to IapPanelViewModel and
 * fills the collection view from its ProductList. ViewDidLoad declares every binding, applies
 * them, then weakly subscribes to ProductList, CurrentCurrencyType, isPurchasing and
 * IapService.Instance.IapInfoList for the updates that bindings alone don't cover. A product list
 * change re-lays the grid, a currency change re-highlights the four tab buttons, and purchase
 * state shows or hides a spinning loading panel. The closing Reposition and OnTabChanged calls
 * bring the layout and tabs in line with the model's starting state.
 */
using Cirrious.CrossCore.WeakSubscription;
using UnityEngine;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using SellaZo.Models.DB;
using EvdaFen.Services.Iap;
using DG.Tweening;

[MvxUnityView("Views/UI/VIPIapPanelView")]
public class IapPanelView : BaseCollectionViewController<IapPanelViewModel>, IMvxModalUnityView
{
    public UIButton CloseButton;
    public TabButton ShowCoinsButton;
    public TabButton ShowGemButton;
    public TabButton ShowKeyButton;
    public TabButton ShowTicketButton;
    public UIButton GetFreeGemButton;
    public UIButton ShowVIPButton;
    public UIGrid IapPackageGrid;
    public GameObject NotEnoughCurrencyContainer;
    public UILabel LabelMessage;
    public GameObject vipRow;
    public UILabel pointsToNextLevel;
    public UILabel NextVipLevel;
    public GameObject MaxVipRow;
    public GameObject VIPLevelContainer;
    public GameObject CurrentKeyRow;
    public UILabel LabelCurrentKeys;
    public GameObject CurrentTicketRow;
    public UILabel LabelCurrentTickets;
    public UILabel CurrentVIPLevel;
    public UIPanel LoadingPanel;
    public UISprite ImageLoading;

    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();
        var bindingSet = this.CreateBindingSet<IapPanelView, IapPanelViewModel>();
        bindingSet.Bind(CloseButton).To(vm => vm.CloseCommand);
        bindingSet.Bind(ShowGemButton.Button).To(vm => vm.ShowGemPackageCommand);
        bindingSet.Bind(ShowCoinsButton.Button).To(vm => vm.ShowCoinPackageCommand);
        bindingSet.Bind(ShowKeyButton.Button).To(vm => vm.ShowKeyPackageCommand);
        bindingSet.Bind(ShowTicketButton.Button).To(vm => vm.ShowTicketPackageCommand);   
        bindingSet.Bind(GetFreeGemButton).To(vm => vm.GetFreeGemCommand);
        bindingSet.Bind(LabelCurrentKeys).To(vm => vm.UserDataService.UserData.UserKey);
        bindingSet.Bind(LabelCurrentTickets).To(vm => vm.UserDataService.UserData.UserTicket);   
        bindingSet.Bind(CurrentKeyRow).For(x => x.active).To(vm => vm.ShowKeyRow);
        bindingSet.Bind(CurrentTicketRow).For(x => x.active).To(vm => vm.ShowTicketRow);
        bindingSet.Bind(ShowVIPButton).To(vm => vm.ShowVIPCommand);
        bindingSet.Bind(vipRow).For(x => x.active).To(vm => vm.ShowVipRow);
        bindingSet.Bind(MaxVipRow).For(x => x.active).To(vm => vm.ShowMaxVipRow);
        // The container's active flag is driven by CurrentVIPLevel through the NotEqualTo
        // converter against an empty string, so the VIP level block follows whether the view model
        // has any level text.
        bindingSet.Bind(VIPLevelContainer).For(x => x.active).To(vm => vm.CurrentVIPLevel).WithConversion(Converters.NotEqualTo, string.Empty);
        bindingSet.Bind(pointsToNextLevel).To(vm => vm.NextVipLevelPointsMessage);
        bindingSet.Bind(NextVipLevel).To(vm => vm.NextVipLevelMessage);
        bindingSet.Bind(CurrentVIPLevel).To(vm => vm.CurrentVIPLevel);
    
        // The source is attached to CollectionView before its binding is declared, so that when
        // Apply runs, the ProductList items flow into a view that can already display them.
        var collectionViewSource = new MvxCollectionViewSource(CollectionView);
        CollectionView.Source = collectionViewSource;
        bindingSet.Bind(collectionViewSource).To(vm => vm.ProductList);

        bindingSet.Bind(GetFreeGemButton.gameObject).For(x => x.active).To(vm => vm.ShowFreeGemButton);

        bindingSet.Bind(LabelMessage).To(vm => vm.Message);
        bindingSet.Bind(NotEnoughCurrencyContainer.gameObject).For(x => x.active).To(vm => vm.ShowNotEnoughCurrency);

        bindingSet.Apply();

        // Each subscription is handed to AddDisposable so it is tied to this view; the weak form
        // keeps the view model and the IapService singleton from holding the view alive.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ProductList, OnProductListChanged));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.CurrentCurrencyType, OnTabChanged));
        AddDisposable(IapService.Instance.WeakSubscribe(() => IapService.Instance.IapInfoList, OnProductPriceChange));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.isPurchasing, BuyingStateChanged));

        // IMPORTANT: NGUI isn't perfect at rendering grids, so we need to reposition it manually on start.
        IapPackageGrid.Reposition();  
        // Called once by hand because the subscription only fires on later changes; without it no
        // tab would show as selected for the starting currency.
        OnTabChanged();
    }

    void BuyingStateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        ShowLoading(ViewModel.isPurchasing);
    }

    /// <summary>
    /// Only logs when IapInfoList changes; prices shown in the grid come through the ProductList
    /// binding.
    /// </summary>
    void OnProductPriceChange(object sender = null, System.ComponentModel.PropertyChangedEventArgs e = null)
    {
        Debug.Log("on product price change");
    }   



    void OnProductListChanged(object sender = null, System.ComponentModel.PropertyChangedEventArgs e = null)
    {
        IapPackageGrid.Reposition();      
    }

    void OnTabChanged(object sender = null, System.ComponentModel.PropertyChangedEventArgs e = null)
    {
        // The four comparisons select exactly one tab when CurrentCurrencyType is coin, gem, key
        // or ticket, and leave every tab unselected for any other type.
        ShowCoinsButton.SetSelected(ViewModel.CurrentCurrencyType == CurrencyType.CURRENCY_COIN);
        ShowGemButton.SetSelected(ViewModel.CurrentCurrencyType == CurrencyType.CURRENCY_GEM);
        ShowKeyButton.SetSelected(ViewModel.CurrentCurrencyType == CurrencyType.CURRENCY_KEY);
        ShowTicketButton.SetSelected(ViewModel.CurrentCurrencyType == CurrencyType.CURRENCY_TICKET);
    }

    public void ShowLoading(bool show)
    {
        // Depth is set before activating so the NGUI loading panel draws above panels with lower
        // depth and covers the purchase UI.
        LoadingPanel.depth = 200;

        LoadingPanel.gameObject.SetActive(show);

        if (show)
        {
            // Each 0.5 s step turns a further -180 degrees; FastBeyond360 with an Incremental loop
            // and a count of -1 keeps adding half turns forever, giving a continuous spin until
            // stopped.
            ImageLoading.transform.DORotate(new Vector3(0, 0, -180), 0.5f, RotateMode.FastBeyond360)
                .SetLoops(-1, LoopType.Incremental)
                .Play();
        }
        else
        {
            // DOKill with true completes the running tween before killing it, so the spinner stops
            // at the end of its current step rather than partway through.
            ImageLoading.transform.DOKill(true);
        }
    }
}
