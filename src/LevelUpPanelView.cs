/*
 * Shows a level-up reward panel. ViewDidLoad binds the title, the coin and gem reward labels, the
 * message label and the collect button to LevelUpPanelViewModel, and fills the collection view
 * from UnlockList; none of these bindings take effect until Apply at the end.
 */
using UnityEngine;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using SellaZo.Models.DB;

[MvxUnityView("Views/UI/NewLevelUpPanelView")]
public class LevelUpPanelView : BaseCollectionViewController<LevelUpPanelViewModel>
{
    public UIButton CollectButton;
    public UILabel CoinLabel;
    public UILabel GemLabel;
    public UILabel TitleLabel;
    public UILabel LevelUpMessageLabel;

    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();
        var bindingSet = this.CreateBindingSet<LevelUpPanelView, LevelUpPanelViewModel>();
        // The format wraps the level number, so level 7 reads "You Reached Level 7!"; the plain
        // "{0}" formats on the reward labels only turn the numbers into text.
        bindingSet.Bind(TitleLabel).To(vm => vm.UserDataService.UserData.UserLevel).WithConversion(Converters.StringFormat, "You Reached Level {0}!");
        bindingSet.Bind(CoinLabel).To(vm => vm.LevelConfig.RewardCoin).WithConversion(Converters.StringFormat, "{0}");
        bindingSet.Bind(GemLabel).To(vm => vm.LevelConfig.RewardGem).WithConversion(Converters.StringFormat, "{0}");      
        // Collecting does nothing beyond running CloseCommand.
        bindingSet.Bind(CollectButton).To(vm => vm.CloseCommand);
        bindingSet.Bind(LevelUpMessageLabel).To(vm => vm.LevelUpMessage);
        var collectionViewSource = new MvxCollectionViewSource(CollectionView);
        CollectionView.Source = collectionViewSource;
        bindingSet.Bind(collectionViewSource).To(vm => vm.UnlockList);
        bindingSet.Apply(); 
    }
}
