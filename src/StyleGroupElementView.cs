using Cirrious.MvvmCross.Binding.BindingContext;

/// <summary>
/// One style group in the settings' list: its name, the button that opens its link and up to four
/// country flags, each shown only when the view model names its sprite.
/// </summary>
public class StyleGroupElementView : BaseCollectionViewCell<StyleGroupElementViewModel>
{
    public UILabel GroupNameLabel;
    public UIButton LinkButton;
    public UISprite FlagSprite1;
    public UISprite FlagSprite2;
    public UISprite FlagSprite3;
    public UISprite FlagSprite4;

    protected override void Awake()
    {
        base.Awake();

        // Bindings wait for the cell's data context, so they are built once a view model is
        // assigned rather than in Awake.
        this.DelayBind(() =>
            {
                var bindingSet = this.CreateBindingSet<StyleGroupElementView, StyleGroupElementViewModel>();
                bindingSet.Bind(GroupNameLabel).To(vm => vm.GroupName);
                bindingSet.Bind(LinkButton).To(vm => vm.OpenLinkCommand);
                bindingSet.Bind(FlagSprite1).To(vm => vm.Sprite1);
                bindingSet.Bind(FlagSprite2).To(vm => vm.Sprite2);
                bindingSet.Bind(FlagSprite3).To(vm => vm.Sprite3);
                bindingSet.Bind(FlagSprite4).To(vm => vm.Sprite4);
                bindingSet.Bind(FlagSprite1.gameObject).For("active").To(vm => vm.HaveSprite1);
                bindingSet.Bind(FlagSprite2.gameObject).For("active").To(vm => vm.HaveSprite2);
                bindingSet.Bind(FlagSprite3.gameObject).For("active").To(vm => vm.HaveSprite3);
                bindingSet.Bind(FlagSprite4.gameObject).For("active").To(vm => vm.HaveSprite4);
                bindingSet.Apply();
            });
    }
}
