/*
 * Builds a product panel whose three collection views (products, categories, brands) get sources
 * bound to the view model's lists. It also binds a hide button to a command and switches between
 * the groups part and the list part whenever the view model's State changes. Sort-order events
 * raised by AssetList are forwarded to SortAssetsCommand, and that handler is detached in Dispose.
 * A nested source lays brand cells out in a single row, each one after the previous.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

using UnityEngine;

using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;

using Assets.Project.Views.UI;
using Cirrious.MvvmCross.Unity.Views;

using UIKit;

using Cirrious.CrossCore.WeakSubscription;

/// <summary>
/// Used to display product image ,which is a group of brand,also drag to scroll brand list
/// </summary>

[MvxUnityView("Views/UI/AssetPanelView")]
public class AssetPanelView : BaseView<AssetPanelViewModel>
{
	public AssetList AssetList;				// AssetList part (AssetCollectionView & AssetSortButtonBar)			
	public AssetGroups AssetGroups;			// AssetGroups part (CategoryCollectionView & BrandCollectionView)
	public UIButton HideAssetsButton;		// bind Opacity

	public UIPanel CategoryPanel;
	public UIPanel BrandPanel;

	protected override void Awake()
	{
		base.Awake();
		this.DelayBind(() => 
		{
			var bindingSet = this.CreateBindingSet<AssetPanelView, AssetPanelViewModel>();			
			// All three helpers add bindings to the same set, so they must run before Apply for
			// those bindings to take effect.
			_bindAssetList(bindingSet);
			_bindCategoryList(bindingSet);
			_bindBrandList(bindingSet);
			bindingSet.Bind(this.HideAssetsButton).To(vm => vm.HideProductsCommand);
			bindingSet.Apply();

			this._addWeakSubscriptions();
			this._addEventListeners();		
		});
	}

	void _addWeakSubscriptions()
	{
		// listen to ViewModel State changes and take appropriate action
		AddDisposable(ViewModel.WeakSubscribe(_changeUIState, () => ViewModel.State));
	}

	/// <summary>
	/// Bind the AssetCollectionView (Product List)
	/// </summary>
	/// <param name="bindingSet">Binding set.</param>
	void _bindAssetList(MvxFluentBindingDescriptionSet<AssetPanelView, AssetPanelViewModel> bindingSet)
	{
		// The source is attached to the collection view before it is bound, so changes to
		// ProductElementViewModelList reach cells through it.
		var assetCollectionViewSource = new MvxCollectionViewSource(AssetList.AssetCollectionView);
		this.AssetList.AssetCollectionView.Source = assetCollectionViewSource;
		
		bindingSet.Bind(assetCollectionViewSource).To(vm => vm.ProductElementViewModelList);		
	}
	
	/// <summary>
	/// Binds the category list (Horizontal List of Categories e.g. TOPS, BOTTOMS)
	/// </summary>
	/// <param name="bindingSet">Binding set.</param>
	void _bindCategoryList(MvxFluentBindingDescriptionSet<AssetPanelView, AssetPanelViewModel> bindingSet)
	{	
		// Categories and brands share this source type and differ only in the two numeric
		// arguments passed here and in the brand helper.
		var categoryCollectionViewSource = new DynamicWidthCollectionViewSource(AssetGroups.CategoryCollectionView, 
		                                                                        90,
		                                                                        0);	
		this.AssetGroups.CategoryCollectionView.Source = categoryCollectionViewSource;
		bindingSet.Bind(categoryCollectionViewSource).To(vm => vm.CategoryList);	
	}


	void _bindBrandList(MvxFluentBindingDescriptionSet<AssetPanelView, AssetPanelViewModel> bindingSet)
	{
		var brandCollectionViewSource = new DynamicWidthCollectionViewSource(AssetGroups.BrandCollectionView,
		                                                                     70,
		                                                                     4);
		this.AssetGroups.BrandCollectionView.Source = brandCollectionViewSource;
		bindingSet.Bind(brandCollectionViewSource).To(vm => vm.BrandList);
	}

	/// <summary>
	/// Collection view source that lays out brand elements side by side
	/// </summary>
	public class BrandCollectionViewSource : MvxCollectionViewSource
	{		
		UIPanel _clipPanel;

		const float _padding = 8f;
		public BrandCollectionViewSource(UICollectionView collectionView, UIPanel clipPanel) : base(collectionView) {
			
			_clipPanel = clipPanel;
		}		

		/// <summary>
		/// Will be called when a new cell is created, good to arrange positions
		/// </summary>
		/// <param name="collectionView">Collection view.</param>
		/// <param name="cell">Cell.</param>
		/// <param name="indexPath">Index path.</param>
		public override void WillDisplayCell(UICollectionView collectionView, UICollectionViewCell cell, 
		                                     IndexPath indexPath)
		{
			var brandElementView = cell.GetComponent<BrandElementView>();

			brandElementView.Sprite.MakePixelPerfect();

			brandElementView.Sprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
			brandElementView.Sprite.MarkAsChanged();

			if (brandElementView != null) 
			{
				// Each cell is placed to the right of the cell at the previous index. This relies
				// on that cell already having been positioned, so cells must be displayed in index
				// order.
				if (indexPath.Index > 0) 
				{
					BrandElementView prevBrand = collectionView.ChildList[indexPath.Index -1].GetComponent<BrandElementView>();
					// The centre moves by half of each width plus the padding. With the previous
					// cell at x 30 and 60 wide, and this cell 40 wide, the new x is 30 + 30 + 20 +
					// 8 = 88. Widths are integers, so a 41-wide sprite contributes 20.
					brandElementView.transform.localPosition = prevBrand.transform.localPosition + new Vector3(prevBrand.Sprite.width/2 + brandElementView.Sprite.width/2 + _padding,0,0);
				} else {
					// The first cell is offset by half its width, which puts its left edge at the
					// row's origin.
					brandElementView.transform.localPosition = new Vector3(brandElementView.Sprite.width/2,0,0);
				}
			}
		}
	}


	void _addEventListeners()
	{
		// Subscribed once inside DelayBind and removed by _cleanUpEventListeners during Dispose.
		this.AssetList.OnAssetSortOrderChanged += _executeSortAssetsCommand;
	}

	void _cleanUpEventListeners()
	{
		this.AssetList.OnAssetSortOrderChanged -= _executeSortAssetsCommand;
	}

	void _executeSortAssetsCommand(AssetSortOrder sortOrder)
	{
		// The sort order chosen in AssetList is handed to the command unchanged.
		ViewModel.SortAssetsCommand.Execute(sortOrder);
	}


	public void OnClose(object sender = null, PropertyChangedEventArgs e = null)
	{
		
	}
	
	protected override void Dispose(bool disposing)
	{
		OnClose(null, null);
		// The listener is detached before the base disposal, so AssetList no longer calls into
		// this view afterwards.
		_cleanUpEventListeners();
		
		base.Dispose(disposing);
	}

	/// <summary>
	/// The optional parameters let this method serve as a WeakSubscribe handler and also be called
	/// directly. Each handled state shows one part and hides the other, and any other State value
	/// leaves the UI unchanged.
	/// </summary>
	public void _changeUIState(object sender = null, PropertyChangedEventArgs e = null)
	{
		switch(ViewModel.State)
		{
		case AssetPanelViewModel.UIState.AssetGroups:

			AssetGroups.Show(true);			
			AssetList.Hide();

			break;

		case AssetPanelViewModel.UIState.Asset:

			AssetGroups.Hide(true);			
			AssetList.Show();

			break;
		}
	}
}
