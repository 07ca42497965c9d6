/*
 * A modal panel shown when the user reaches a new VIP level. It binds the title, message, image
 * and close command, and fills its collection view with the level's bonus list through an
 * MvvmCross collection source.
 */
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;

[MvxUnityView("Views/UI/NewVIPLevelUpPanelView")]
public class VIPLevelUpPanelView : BaseCollectionViewController<VIPLevelUpPanelViewModel>, IMvxModalUnityView
{
    public UIButton CollectButton;
    public UITexture Image;
    public UILabel TitleLabel;
    public UILabel LevelUpMessageLabel;

    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();

        var bindings = this.CreateBindingSet<VIPLevelUpPanelView, VIPLevelUpPanelViewModel>();
        // StringFormat puts the level number into the title, so VipLevel 5 shows "You Reached
        // VIP5!".
        bindings.Bind(TitleLabel).For(view => view.text).
            To(viewModel => viewModel.VIP_LevelConfig.VipLevel).
            WithConversion(Converters.StringFormat, "You Reached VIP{0}!");
        bindings.Bind(CollectButton).For(view => view.Command).To(viewModel => viewModel.CloseCommand);
        bindings.Bind(LevelUpMessageLabel).For(v => v.text).To(vm => vm.LevelUpMessage);
        bindings.Bind(Image).For(v => v.Texture2d).To(vm => vm.VIPLevelTexturePath);

        // The source is attached to CollectionView before its ItemsSource binding is applied, so
        // the VIPBonusList items are displayed through it.
        var vipBonusSource = new MvxCollectionViewSource(CollectionView);
        CollectionView.Source = vipBonusSource;
        bindings.Bind(vipBonusSource).For(x => x.ItemsSource).To(vm => vm.VIPBonusList);

        bindings.Apply();
    }
}
