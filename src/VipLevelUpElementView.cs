/*
 * Shows one VIP benefit row by binding a name label and a value label to the cell's view model.
 */
using UnityEngine;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.ViewModels;

public class VipLevelUpElementView : BaseCollectionViewCell<VipLevelUpElementViewModel>
{
    public UILabel BenefitNameLabel;
    public UILabel BenefitValueLabel;
    

    protected override void Awake()
    {
        base.Awake();

        // The bindings are deferred until the cell receives its data context, so recycled cells
        // bind to their current item.
        this.DelayBind(() =>
            {
                var bindingSet = this.CreateBindingSet<VipLevelUpElementView, VipLevelUpElementViewModel>();
                bindingSet.Bind(BenefitNameLabel).To(vm => vm.Name);
                bindingSet.Bind(BenefitValueLabel).To(vm => vm.Value);
                bindingSet.Apply();
            });
    }
}
