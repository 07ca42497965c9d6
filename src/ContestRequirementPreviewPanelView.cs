/*
 * Binds a requirement preview panel's close button and item collection when it loads, then sets
 * the window height from the item count when it appears.
 */
using UnityEngine;
using Cirrious.MvvmCross.Views;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;

[MvxUnityView("Views/UI/ContestRequirementPreviewPanelView")]
public class ContestRequirementPreviewPanelView : BaseCollectionViewController<ContestRequirementPreviewPanelViewModel>
{
    public UIGrid Grid;
	public UIButton CloseButton;
    public UISprite ImageWindow;

    protected override void ViewDidLoad()
    {        
        base.ViewDidLoad();
        var set = this.CreateBindingSet<ContestRequirementPreviewPanelView, ContestRequirementPreviewPanelViewModel>();
        set.Bind(CloseButton).To(vm => vm.CloseCommand);
        // Same order as the requirement panel: the source is assigned before ItemsSource is bound.
        var source = new MvxCollectionViewSource(CollectionView);
        CollectionView.Source = source;
        set.Bind(source).For(x => x.ItemsSource).To(vm => vm.Collection);
        set.Apply();
        Grid.Reposition();
    }

    #region IMvxView implementation
    override public void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(animated);
        // The height has no base: four items give 4 * 106 = 424, and an empty collection gives a
        // height of 0.
        float height = (this.CollectionView.ChildList.Count * 106);
        ImageWindow.height = (int)height;
        Grid.Reposition();
    }
    #endregion
}
