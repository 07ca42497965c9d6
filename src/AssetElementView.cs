using UnityEngine;
using UnityEngine.UI;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;


/// <summary>
/// An asset(product) element in the AssetCollectionView
/// </summary>
public class AssetElementView : BaseCollectionViewCell<AssetElementViewModel>
{	
	public UILabel 		OrderCostLabel;
	public UILabel 		TimeLabel;
	public UILabel 		LockLabel;
	public UISprite 	FrameSprite;
	public UISprite		AssetSprite;
	public UISprite		SelectedSprite;
	public UIButton 	AssetButton;
	public GameObject	LockedGroup;
	public GameObject	OrderTimeGroup;
	public UIToggle		SelectedToggle;
	
	
	protected override void Awake()
	{
		base.Awake();

		this.DelayBind(() =>  {


			var set = this.CreateBindingSet<AssetElementView, AssetElementViewModel>();
			// OrderCost is passed through the format string "{0}" to turn it into label text.
			set.Bind(OrderCostLabel).To(vm => vm.Asset.OrderCost).WithConversion(Converters.StringFormat, "{0}");
			set.Bind(TimeLabel).To(vm => vm.OrderTime).WithConversion(Converters.TimerText, 1);
			set.Bind(AssetButton).To(vm => vm.SelectAssetCommand);
			set.Bind(AssetSprite).To(vm => vm.SpriteName);
			// The lock overlay is shown or hidden by binding the GameObject's active state to
			// Locked.
			set.Bind(LockedGroup.gameObject).For("active").To(vm => vm.Locked);	
			set.Bind(LockLabel).To(vm => vm.LockMessage);
			set.Apply();	
		});
	}


	/// <summary>
	/// Get called when this element view is selected or not
	/// </summary>
	/// <param name="value">If set to <c>true</c> value.</param>
	public void OnSelected(bool value)
	{	
		// if Locked asset, then don't change border			
		if (ViewModel.Locked)
		{
			// A locked tile always keeps its plain frame. The selection toggle is forced off, so
			// the tile never stays marked as selected.
			FrameSprite.enabled = true;
			SelectedSprite.enabled = false;			
			SelectedToggle.value = false;

			return;
		}
		
		// Frame and highlight always switch in opposite directions, so only one is visible at a
		// time.
		FrameSprite.enabled = !value;
		SelectedSprite.enabled = value;		
	}
}
