/*
 * Shows a rewarded-video offer that gives either gems or coins. Its two buttons are bound to the
 * view model's close and show commands. Which reward group is visible, and what amount is shown,
 * is set once when the view loads, so later view-model changes do not update it.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity;
using Cirrious.MvvmCross.Unity.Views;
using UnityEngine;

[MvxUnityView("Views/UI/SmartAdsPanelView")]
public class SmartAdsPanelView : BaseCollectionViewController<SmartAdsPanelViewModel>
{
    public GameObject GroupGemsReward;
    public GameObject GroupCoinsReward;
    public UILabel RewardText;
    public UILabel RewardTextLarge;
    public UIButton CloseButton;
    public UIButton ShowVedioAdsButton;

    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();

        var bindingSet = this.CreateBindingSet<SmartAdsPanelView, SmartAdsPanelViewModel>();

        bindingSet.Bind(CloseButton).To(vm => vm.CloseCommand);
        bindingSet.Bind(ShowVedioAdsButton).To(vm => vm.ShowVedioAdsCommand);
        bindingSet.Apply();

        // Only one reward group is active at a time. Both labels show the same amount, taken from
        // the matching gem or coin value.
        if (ViewModel.IsGemsRewards)
        {
            GroupGemsReward.SetActive(true);
            GroupCoinsReward.SetActive(false);
            RewardText.text = ViewModel.RewardGemAmount.ToString();
            RewardTextLarge.text = ViewModel.RewardGemAmount.ToString();
        }
        else
        {
            GroupGemsReward.SetActive(false);
            GroupCoinsReward.SetActive(true);
            RewardText.text = ViewModel.RewardCoinsAmount.ToString();
            RewardTextLarge.text = ViewModel.RewardCoinsAmount.ToString();
        }


    }
}
