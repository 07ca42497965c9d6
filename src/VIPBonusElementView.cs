/*
 * A collection cell that shows one VIP benefit's name and value. The label bindings and the value
 * colour are set up once the cell's view model is available.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using UnityEngine;

public class VIPBonusElementView : BaseCollectionViewCell<VIPBonusElementViewModel>
{
    public UILabel BenefitNameLabel;
    public UILabel BenefitValueLabel;
    
    protected override void Awake()
    {
        base.Awake();
        this.DelayBind(() =>
        {
            var bindings = this.CreateBindingSet<VIPBonusElementView, VIPBonusElementViewModel>();

            // The colour is chosen once at binding time and is not bound, so a later change to
            // Unlocked does not recolour the label.
            BenefitValueLabel.color = (ViewModel.Unlocked)
                ? new Color(0, 113f / 255, 188f / 255)
                : new Color(0.2f, 0.2f, 0.2f);

            bindings.Bind(BenefitNameLabel).For(v => v.text).To(vm => vm.Name);
            bindings.Bind(BenefitValueLabel).For(v => v.text).To(vm => vm.Value);

            bindings.Apply();
        });
        
    }
}
