using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using UIKit;

/// <summary>
/// The filter panel over an asset list: its filter types (a filter element each) and the tags of
/// the selected type (a filter sub element each, in a scroll view). A tag changes the filter of
/// the screen that opened the panel at once; reset clears it, close leaves.
/// </summary>
[MvxUnityView("Views/UI/FilterView")]
public class FilterView : BaseViewController<FilterViewModel>, IMvxModalUnityView
{
    public UICollectionView ElementCollectionView;
    public UICollectionView SubElementCollectionView;
    public UIScrollView SubElementScrollView;
    public UIButton CloseButton;
    public UIButton ResetButton;

    protected override void ViewDidLoad()
    {
        base.ViewDidLoad();
        var set = this.CreateBindingSet<FilterView, FilterViewModel>();

        var elementSource = new MvxCollectionViewSource(ElementCollectionView);
        ElementCollectionView.Source = elementSource;
        set.Bind(elementSource).To(vm => vm.Collection);

        var subElementSource = new MvxCollectionViewSource(SubElementCollectionView);
        SubElementCollectionView.Source = subElementSource;
        set.Bind(subElementSource).To(vm => vm.SubElementCollection);

        set.Bind(CloseButton).To(vm => vm.CloseCommand);
        set.Bind(ResetButton).To(vm => vm.ResetCommand);
        set.Bind(ResetButton).For("isEnabled").To(vm => vm.ResetFilterButtonEnabled);
        set.Apply();

        // Another type's tags start at the top of their scroll view.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.SubElementChanged, (s, e) => SubElementScrollView.ResetPosition()));
    }
}
