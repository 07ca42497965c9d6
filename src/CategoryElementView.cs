/*
 * Collection cell that shows a category sprite and forwards button presses to the view model's
 * select command once the view model is bound.
 */
using UnityEngine;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;

public class CategoryElementView : BaseCollectionViewCell<CategoryElementViewModel>
{
    public UISprite Sprite;
    public UIButton Button;

    protected override void Awake()
    {
        base.Awake();
        
        this.DelayBind(() => 
        {
            var set = this.CreateBindingSet<CategoryElementView, CategoryElementViewModel>();
            
            set.Bind(Sprite).To(vm => vm.SpriteName);
            set.Bind(Button).To(vm => vm.OnSelectCommand);
            
            set.Apply();
            
            // Copied once at bind time, so the button's normal sprite does not track later
            // SpriteName changes.
            Button.normalSprite = string.Format("{0}", ViewModel.SpriteName);
        });
    }
}
