using Cirrious.MvvmCross.Binding.BindingContext;

/// <summary>
/// One product the new level unlocks, in the level-up panel's list: its name, brand and thumbnail.
/// </summary>
public class UnlockElementView : BaseCollectionViewCell<UnlockElementViewModel>
{
    public UILabel ProductNameLabel;
    public UILabel BrandNameLabel;
    public UITexture ThumbnailTexture;

    protected override void Awake()
    {
        base.Awake();

        // Bindings wait for the cell's data context, so they are built once a view model is
        // assigned rather than in Awake.
        this.DelayBind(() =>
            {
                var bindingSet = this.CreateBindingSet<UnlockElementView, UnlockElementViewModel>();
                bindingSet.Bind(ProductNameLabel).To(vm => vm.ProductName);
                bindingSet.Bind(BrandNameLabel).To(vm => vm.BrandName);
                bindingSet.Bind(ThumbnailTexture).To(vm => vm.Thumbnail);
                bindingSet.Apply();
            });
    }
}
