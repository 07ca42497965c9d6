/*
 * Shows a special-deal button with its icon and a countdown, bound to the view model once one is
 * available. The button's visibility follows IsShow. Exactly one of the two icons is active,
 * chosen by IsNuxDeal. Outside callers report changes in whether the indicator may be shown
 * through OnCanShowChanged, which passes them to the view model.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity;
using Cirrious.MvvmCross.Unity.Views;
using UnityEngine;
using Cirrious.CrossCore.WeakSubscription;

[MvxUnityView("Views/UI/SpecialDealIndicatorView")]
public class SpecialDealIndicatorView : BaseView<SpecialDealIndicatorViewModel>
{

    public UITexture SpecialDealIconTexture;
    public UIButton Button;
    public UILabel RemainingTimeLabel;
    public UITexture NuxDealIconTexture;
    protected override void Awake()
    {
        base.Awake();

        this.DelayBind(() =>
        {
            var bindingSet = this.CreateBindingSet<SpecialDealIndicatorView, SpecialDealIndicatorViewModel>();

            bindingSet.Bind(Button).To(vm => vm.ShowSpecialDealCommand);
            bindingSet.Bind(SpecialDealIconTexture).To(vm => vm.SpecialDealIconTextureName);

            // The remaining time goes through the timer-text converter with parameter 2.
            bindingSet.Bind(RemainingTimeLabel).To(vm => vm.RemainingTime).WithConversion(Converters.TimerText, 2);
            bindingSet.Bind(Button.gameObject).For(v => v.active).To(vm => vm.IsShow);


            // The special icon is bound through Not and the other icon directly, so the two are
            // never both active.
            bindingSet.Bind(SpecialDealIconTexture.gameObject).For(v => v.active).To(vm => vm.IsNuxDeal).WithConversion(Converters.Not);
            bindingSet.Bind(NuxDealIconTexture.gameObject).For(v => v.active).To(vm => vm.IsNuxDeal);
            bindingSet.Apply();

        });
    }

    /// <summary>
    /// Passes the flag straight to the view model, which decides what changes.
    /// </summary>
    public void OnCanShowChanged(bool canShow)
    {
        ViewModel.OnCanShowChanged(canShow);
    }
}
