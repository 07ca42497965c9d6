/*
 * Shows a panel listing the items that a locked item still requires. The panel binds its OK
 * button, its message label and a collection source over UnlockList. Each cell binds its name, its
 * thumbnail and a fallback sprite to its own element view model.
 */
using System;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Unity.Views;
using Action = System.Action;
using Object = UnityEngine.Object;

public class RequirementNotMetElementView : MvxCollectionViewCell
{
	public UILabel AssetLabel;
	public UITexture ItemTexture;
    public UISprite HiddenSprite;

	/// <summary>
	/// Casts the base view model, so a view model of another type makes the getter throw
	/// InvalidCastException.
	/// </summary>
	new public RequirementNotMetElementViewModel ViewModel
	{
		get { return (RequirementNotMetElementViewModel)base.ViewModel; }
		set { base.ViewModel = value; }
	}

	protected override void Awake()
	{
		base.Awake();
		// DelayBind defers these bindings until a data context is set, because a cell exists
		// before its view model is assigned.
		this.DelayBind(() =>
			{
				var set = this.CreateBindingSet<RequirementNotMetElementView, RequirementNotMetElementViewModel>();
				set.Bind(AssetLabel).To(vm => vm.ProductName);
				set.Bind(ItemTexture).To(vm => vm.Thumbnail);
                set.Bind(HiddenSprite.gameObject).For("active").To(vm => vm.Thumbnail).WithConversion(Converters.IsNull);
				set.Apply();
			});
	}
}

/// <summary>
/// When player attempts to unlock an item that cannot be unlocked with available player unlock requirements, this view is shown.
/// A list of required items will be listed.
/// </summary>
[MvxUnityView("Views/UI/RequirementNotMetPanelView")]
public class RequirementNotMetPanelView : BaseCollectionViewController<RequirementNotMetPanelViewModel>
{
	public UIButton OKButton;
	public UILabel RequirementNotMetMessageLabel;

	protected override void ViewDidLoad()
	{
		base.ViewDidLoad();

		var set = this.CreateBindingSet<RequirementNotMetPanelView, RequirementNotMetPanelViewModel>();
		set.Bind(OKButton).To(vm => vm.SelectOkCommand);
		set.Bind(RequirementNotMetMessageLabel).To(vm => vm.RequirementNotMetMessage);
		// The source is attached to CollectionView before it is bound, so the displayed cells
		// follow UnlockList.
		var source = new MvxCollectionViewSource(CollectionView);
		CollectionView.Source = source;
		set.Bind(source).To(vm => vm.UnlockList);
		set.Apply();
	}
}
