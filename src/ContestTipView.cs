/*
 * Shows a modal tip with bound title, image and close command, plus a counter label that is kept
 * in step with ViewModel.Counter through a weak subscription.
 */
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Views;
using EvdaFen.MvvmCross.ViewModels;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.WeakSubscription;

[MvxUnityView("Views/UI/ContestTipView")]
public class ContestTipView : BaseCollectionViewController<ContestTipViewModel>, IMvxModalUnityView
{
    public UILabel Title;
    public UITexture TipImage;
    public UIButton CloseButton;
    public UILabel CounterLabel;

    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();
        var set = this.CreateBindingSet<ContestTipView, ContestTipViewModel>();
        set.Bind(Title).To(vm => vm.Title);
        set.Bind(TipImage).To(vm => vm.TipImagePath);
        set.Bind(CloseButton).To(vm => vm.CloseViewModelCommand);
        set.Apply();
        // The subscription is registered with AddDisposable so it is released together with the
        // view.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.Counter, (s, e) => OnCounterChanged()));
        // Called once here because the subscription only reports later changes to Counter.
        OnCounterChanged();
    }

    private void OnCounterChanged()
    {
        CounterLabel.text = ((int)this.ViewModel.Counter).ToString();
        // A counter of zero or below hides the label.
        CounterLabel.gameObject.SetActive((int)this.ViewModel.Counter > 0);
    }


    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);

    }
}
