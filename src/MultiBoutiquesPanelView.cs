/*
 * Shows the boutique list panel, with a loading screen and a progress bar, all driven by one panel
 * view model. ViewDidLoad binds the list to a collection source and binds the loading visibility,
 * splash image and back button. It then records the bar's full width and shrinks the bar to zero.
 * Later progress changes resize the bar, and the appear and disappear events call the view model's
 * OnEnter and OnLeave.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.CrossCore.WeakSubscription;
using UnityEngine;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding;
using UIKit;


[MvxUnityView("Views/UI/MultiBoutiquesPanelView")]
public class MultiBoutiquesPanelView : BaseViewController<MultiBoutiquesPanelViewModel>
{
    public UIPanel MultiBoutiquesPanel;
    public UICollectionView BoutiqueCollectionView;

    public UIGrid BoutiqueGrid;

    public GameObject LoadingScreen;
    public GameObject LoadingBar;
    public UISprite ImageLoadingBar;
    public UITexture SplashImage;

    public UIButton BackButton;

    private float _maxWidth;

    public UIWidget Container;

    protected override void ViewDidLoad()
    {


        base.ViewDidLoad();
        var set = this.CreateBindingSet<MultiBoutiquesPanelView, MultiBoutiquesPanelViewModel>();
        // The source is given to the collection view before it is bound, so that each BoutiqueList
        // item fills one cell.
        var source = new MvxCollectionViewSource(BoutiqueCollectionView);
        BoutiqueCollectionView.Source = source;
        set.Bind(source).To((MultiBoutiquesPanelViewModel vm) => vm.BoutiqueList);

        set.Bind(SplashImage).To((MultiBoutiquesPanelViewModel vm) => vm.SplashImageName);
        set.Bind(LoadingScreen).For("active").To((MultiBoutiquesPanelViewModel vm) => vm.IsLoading);
        set.Bind(LoadingBar).For("active").To((MultiBoutiquesPanelViewModel vm) => vm.ShowLoadingBar);

        set.Bind(BackButton).To((MultiBoutiquesPanelViewModel vm) => vm.BackCommand);

        set.Apply();

        // The full width of the bar sprite is saved before it is zeroed, because this saved value
        // is the 100 percent width.
        _maxWidth = ImageLoadingBar.width;
        ImageLoadingBar.width = 0;

        Container.UpdateAnchors();

        // This is registered after the width is saved, and it does not fire at first, so the bar
        // stays at zero until the progress first changes.
        AddDisposable(ViewModel.WeakSubscribe(
                () => ViewModel.LoadingProcess,
            (s, e) => {
                SetLoadingProcess();
            }));
    }

    private void SetLoadingProcess()
    {
        // The progress is treated as a percentage, so 50 with a 400-pixel bar gives 50 * 400 *
        // 0.01 = 200 pixels, cut down to an int.
        ImageLoadingBar.width = (int)(ViewModel.LoadingProcess * _maxWidth * 0.01f);
    }

    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        // Each time the panel appears, the view model is told it was entered, and this pairs with
        // OnLeave when the panel disappears.
        ViewModel.OnEnter();
    }

    public override void ViewDidDisappear(bool animated)
    {
        base.ViewDidDisappear(animated);
        ViewModel.OnLeave();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

    }
}
