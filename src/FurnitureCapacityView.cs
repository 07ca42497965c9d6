using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using UIKit;

/// <summary>
/// The furniture capacity part of the decorate panel: one FurnitureCapacityElementView a furniture type.
/// </summary>
public class FurnitureCapacityView : BaseView<FurnitureCapacityViewModel>
{
	public UICollectionView CollectionView;
	public UIGrid Grid;

	protected override void Awake()
	{
		base.Awake();

		this.DelayBind(() =>
		{
			var set = this.CreateBindingSet<FurnitureCapacityView, FurnitureCapacityViewModel>();
			var source = new MvxCollectionViewSource(CollectionView);
			CollectionView.Source = source;
			set.Bind(source).For(x => x.ItemsSource).To(vm => vm.Elements);
			set.Apply();
			if (Grid != null)
			{
				Grid.Reposition();
			}
		});
	}
}
