/*
 * Popover whose active state follows the character's Show flag. Its arrow sprite is chosen once,
 * at bind time, from whether the character is you.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using UnityEngine;

public class CharacterTypePopover : BaseView<CharacterViewModel>
{
    public UIFollow Follow;
    public UISprite ArrowSprite;

    protected override void Awake()
    {
        base.Awake();
        this.DelayBind(()=>
        {
            var set = this.CreateBindingSet<CharacterTypePopover, CharacterViewModel>();
            set.Bind(this.gameObject).For("active").To(vm => vm.Character.Show);
            set.Apply();
            // Runs only once after binding, so the sprite picked here is not re-evaluated if the
            // character later changes.
            if(ViewModel.Character.IsYou())
            {
                ArrowSprite.spriteName = "staff";
            }
            else
            {
                ArrowSprite.spriteName = "staff_b";
            }
        });
    }
}
