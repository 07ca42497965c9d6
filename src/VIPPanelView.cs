/*
 * Builds the VIP panel. When the view loads, one binding set wires two collection lists, the store
 * and close buttons, several labels, visibility flags and a background texture to the view model.
 * It then subscribes to the selected level, so the required-points label, logo text and list
 * layout refresh whenever the selection changes. The static instance points at the last panel that
 * loaded. The default background texture is loaded from resources on load and released on destroy.
 */
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using UnityEngine;
using UIKit;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using SellaZo.Models.DB;
using Cirrious.MvvmCross.Binding.Unity.Views;

[MvxUnityView("Views/UI/NewVIPPanelView")]
public class VIPPanelView : BaseCollectionViewController<VIPPanelViewModel>, IMvxModalUnityView
{

    public UISlider VIPLevelProgress;
    public UIButton BuyPackageButton;
    public UIButton BuyPackageButton2;
    public UIButton CloseButton;
    public UILabel CurrentVipLevelLabel;
    public UILabel CurrentVipPoint;
    public UILabel RequireVIPPoint;
    public UILabel vipLogoLabel;
    public UILabel YourBonusLabel;
    public UILabel requiredPointsToLevelLabel;
    public AnimatedVIPPointsContainer VIPContainer;
    public GameObject vipLayout;
    public GameObject vip0Layout;
    public GameObject requiredPointsContainer;
    public UITexture DefaultBGTexture;
    public UITexture BGTexture;
    public UILabel DefaultDescription;
    public ToggleManager LevelToggleManager;
    public UICollectionView VIPLevelList;
    public UICollectionView VIPBonusList;
    public UIScrollView VIPLevelScrollView;

    public UICenterOnChild VIPLevelScrollViewCenterController;

#region Designer widgets

    public GameObject Empty;

    public UIScrollView VipLevelScrollView;
#endregion

    /// <summary>
    /// Assigned in ViewDidLoad, so it holds whichever panel loaded most recently.
    /// </summary>
    private static VIPPanelView _Instance;

    public static VIPPanelView Instance
    {
        get
        {
            return _Instance;
        }
    }

    protected override void ViewDidLoad ()
    {
        base.ViewDidLoad ();
        _Instance = this;
        var bindingSet = this.CreateBindingSet<VIPPanelView,VIPPanelViewModel>();
        // Each collection view gets its own source, assigned to the view before binding so the
        // bound items render into that view.
        MvxCollectionViewSource VIPLevelListCollectionSource = new MvxCollectionViewSource(VIPLevelList);
        VIPLevelList.Source = VIPLevelListCollectionSource;
        bindingSet.Bind(VIPLevelListCollectionSource).To(vm => vm.VIPLevelList);
        
        MvxCollectionViewSource VIPBonusListCollectionSource = new MvxCollectionViewSource(VIPBonusList);
        VIPBonusList.Source = VIPBonusListCollectionSource;
        bindingSet.Bind(VIPBonusListCollectionSource).To(vm => vm.VIPBonusList);

        // Both purchase buttons run the same store command.
        bindingSet.Bind(BuyPackageButton).To(vm => vm.GoToStoreCommand);
        bindingSet.Bind(BuyPackageButton2).To(vm => vm.GoToStoreCommand);
        bindingSet.Bind(CloseButton).To(vm => vm.CloseCommand);

        bindingSet.Bind(CurrentVipLevelLabel).To(vm => vm.CurrentVIPLevelConfig.VipLevel).WithConversion(Converters.StringFormat, "VIP {0}");

        // The level label's game object is active only for a current VIP level above zero.
        bindingSet.Bind(CurrentVipLevelLabel.gameObject).For("active").To(vm => vm.CurrentVIPLevelConfig.VipLevel).WithConversion(Converters.GreaterThan, 0);
        bindingSet.Bind(CurrentVipPoint).To(vm => vm.UserDataService.UserData.UserVIP_Pt);
        bindingSet.Bind(RequireVIPPoint).To(vm => vm.RequiredPoint);
        bindingSet.Bind(vipLogoLabel).To(vm => vm.VipLogoLevel);
        // requiredPointsContainer and YourBonusLabel use the same flag, one inverted, so exactly
        // one shows: locked shows the required points, unlocked shows the bonus label.
        bindingSet.Bind(requiredPointsContainer.gameObject).For("active").To(vm => vm.Islocked);

        bindingSet.Bind(YourBonusLabel.gameObject).For("active").To(vm => vm.Islocked).WithConversion(Converters.Not, null);
        bindingSet.Bind(BGTexture).To(vm => vm.VIPLevelTexturePath);
        // Apply activates every binding declared above in one step.
        bindingSet.Apply();

        // The subscription is kept in the view's disposables so it ends with the view.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.SelectedVIPLevelConfig, OnSelectVIPLevelConfig));
        // The progress value is read once here rather than bound, so later changes to
        // VipPtBarProgress do not move the slider.
        VIPLevelProgress.value = ViewModel.VipPtBarProgress;
        // Called directly once so the labels match the initial selection before any change
        // notification arrives.
        OnSelectVIPLevelConfig();

        DefaultBGTexture.mainTexture = Resources.Load<Texture2D>("VIP0");
    }

    private void OnSelectVIPLevelConfig(object sender = null, System.ComponentModel.PropertyChangedEventArgs e = null)
    {
        // Unity's overloaded equality treats a destroyed object as null, so a late notification
        // after destruction does nothing.
        if(this == null || gameObject == null)
        {
            return;
        }
        // Maps the selected level to a config id one lower, clamped at zero: level 3 gives 2, and
        // levels 0 and 1 both give 0.
        var vipLevelUpViewModelVipLevelUpId = ViewModel.SelectedVIPLevelConfig.VipLevel <= 0 ? 0 : ViewModel.SelectedVIPLevelConfig.VipLevel - 1;
        requiredPointsToLevelLabel.text = GameController.Instance.UserDataService.GetVIPLevelConfig(vipLevelUpViewModelVipLevelUpId).RequirePoints.ToString();
        vipLogoLabel.text = ViewModel.SelectedVIPLevelConfig.DisplayName;
        // Flags the grid to lay out its children again after the data changes.
        VIPLevelList.Grid.repositionNow = true;

        VIPBonusList.Grid.repositionNow = true;
        // CanJump is cleared after one jump, so later selection changes do not jump again.
        if (ViewModel.CanJump)
        {
            ViewModel.jumpToLevel(vipLevelUpViewModelVipLevelUpId);
            ViewModel.CanJump = false;
        }

    }

    protected override void OnDestroy()
    {
        // Releases the texture loaded in ViewDidLoad before the base teardown runs.
        Resources.UnloadAsset(DefaultBGTexture.mainTexture);
        base.OnDestroy();
    }
}
