/*
 * Renders one in-app purchase package as a collection cell, binding gain, price, description,
 * package sprite, highlight and VIP point fields to its view model and routing the button to the
 * select command. Either the gems/cash container or the keys container is visible, never both,
 * chosen by ShowKeysContainer. A weak subscription re-lays out the VIP description table whenever
 * the VIP label becomes visible.
 */
using Cirrious.CrossCore.WeakSubscription;
using UnityEngine;
using Cirrious.MvvmCross.Binding.BindingContext;

public class IapElementView : BaseCollectionViewCell
{
	public UILabel GainLabel;
	public UILabel PriceLabel;
	public UILabel DescriptionLabel;
	public UISprite IapPackageSprite;
	public UIButton Button;
	public GameObject BestPackageIndicator;
	public GameObject VipPointsObj;
	public UILabel VipDescriptionLabel;
	public UILabel VipPointsLabel;
	public UITable VipDescriptiontable;
	public GameObject GemsCashContainer;
	public GameObject KeysContainer;
	public UILabel KeysPriceLabel;
	public UILabel KeysGainLabel;

	/// <summary>
	/// Casts the base view model, so a view model of another type throws InvalidCastException here.
	/// </summary>
	new public IapElementViewModel ViewModel { get { return (IapElementViewModel)base.ViewModel; } set { base.ViewModel = value; } }

	protected override void Awake () {
		base.Awake();
		// DelayBind defers these bindings until a view model is available, since the subscription
		// below reads ViewModel directly.
		this.DelayBind (() => {
			var set = this.CreateBindingSet<IapElementView, IapElementViewModel>();
			set.Bind(GemsCashContainer).For("active").To(vm => vm.ShowKeysContainer).WithConversion(Converters.Not, null);
			set.Bind(KeysContainer).For("active").To(vm => vm.ShowKeysContainer);
			set.Bind(GainLabel).To (vm => vm.Gain);
			set.Bind(KeysGainLabel).To (vm => vm.KeyGain);
			set.Bind(PriceLabel).To (vm => vm.Price).WithConversion(Converters.StringFormat, "{0}");
			// Both price labels show the same Price; only the container that is active is seen.
			set.Bind(KeysPriceLabel).To (vm => vm.Price).WithConversion(Converters.StringFormat, "{0}");
			set.Bind(DescriptionLabel).To (vm => vm.Description);
			set.Bind(IapPackageSprite).To(vm => vm.PackageName);
			set.Bind(Button).To(vm => vm.SelectIapPackageCommand);
			set.Bind(BestPackageIndicator.gameObject).For("active").To(vm => vm.IsHighlight);
			set.Bind(VipPointsObj.gameObject).For("active").To(vm => vm.ShowVipPointsLabel);
			set.Bind(VipDescriptionLabel.gameObject).For("active").To(vm => vm.ShowVipPointsLabel);
			set.Bind(VipDescriptionLabel).To(vm => vm.VipDescription);
			// For example, a PackageVipPts of 50 displays as "+50 VIP points".
			set.Bind(VipPointsLabel).To(vm => vm.PackageVipPts).WithConversion(Converters.StringFormat, "+{0} VIP points");
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowVipPointsLabel, OnShowVIP));
			IapPackageSprite.MakePixelPerfect();
			set.Apply();
		});
	}

	/// <summary>
	/// Repositions only when the label turns visible, so the table lays out its newly shown rows;
	/// hiding needs no relayout here.
	/// </summary>
	private void OnShowVIP (object sender, System.ComponentModel.PropertyChangedEventArgs e) {
		if (this.ViewModel.ShowVipPointsLabel){
			VipDescriptiontable.repositionNow = true;
		}
	}
}
