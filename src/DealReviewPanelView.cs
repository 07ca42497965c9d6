/*
 * Modal detail panel for one deal. It binds the deal name to both the header and the info title,
 * binds the texture, and binds DisplayItemList to a collection source. The back and close buttons
 * both trigger BackCommand. An info overlay is opened by the info button and closed by clicking
 * the Block button. Both are plain NGUI click listeners attached at load rather than bindings, so
 * the overlay's visibility lives only in this view and not in the view model.
 */
using System;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using UIKit;
using UnityEngine;
using Object = UnityEngine.Object;
using Texture = UnityEngine.Texture;

/// <summary>
/// お宝帖(詳細)View
/// </summary>
[MvxUnityView("Views/UI/DealReviewPanelView")]
public class DealReviewPanelView : BaseCollectionViewController<DealReviewPanelViewModel>, IMvxModalUnityView
{
    public UIButton BtnBack;
    public UIButton BtnInfo;
    public UILabel SpecialDealName;
    public UITexture SpecialDealTexture;

    public UIButton BtnClose;
    /// <summary>
    /// お宝アイテムリスト
    /// </summary>
    public UICollectionView SpecialDealItemList;

    public UILabel InfoTitle;
    public UIButton Block;
    public GameObject InfoPanel;
    public UIGrid InfoGrid;

	/// <summary>
	/// ビューDidロード
	/// </summary>
	protected override void ViewDidLoad()
    {
        base.ViewDidLoad();
        
        var set = this.CreateBindingSet<DealReviewPanelView, DealReviewPanelViewModel>();
        set.Bind(BtnBack).To(vm => vm.BackCommand);
        set.Bind(SpecialDealName).To(vm => vm.DealName);
        set.Bind(SpecialDealTexture).To(vm => vm.DealTexture);
        // Same DealName as the header, so the overlay's title always matches the shown deal.
        set.Bind(InfoTitle).To(vm => vm.DealName);
        var itemSource = new MvxCollectionViewSource(SpecialDealItemList);
        SpecialDealItemList.Source = itemSource;
        set.Bind(itemSource).To(vm => vm.DisplayItemList);
        // Close and back share BackCommand, so both leave the panel the same way.
        set.Bind(BtnClose).To(vm => vm.BackCommand);
        set.Apply();
        // UIEventListener.Get attaches or reuses one listener per GameObject, and += adds this
        // handler to its onClick.
        UIEventListener.Get(BtnInfo.gameObject).onClick += OnInfoBtnClicked;
        UIEventListener.Get(Block.gameObject).onClick += OnBlockBtnClicked;
    }
    
    private void OnInfoBtnClicked(GameObject go)
    {
        // Shows the overlay; nothing here hides it except a click on Block.
        InfoPanel.SetActive(true);
    }
    private void OnBlockBtnClicked(GameObject go)
    {
        // Block is the dismiss target for the overlay opened by the info button.
        InfoPanel.SetActive(false);
    }

	/// <summary>
	/// Views the will appear.
	/// </summary>
	public override void ViewWillAppear(bool animated)
	{
		base.ViewWillAppear(animated);
    }

	/// <summary>
	/// Views the did appear.
	/// </summary>
	public override void ViewDidAppear(bool animated)
	{
		// Only forwards to the base implementation, as do the neighbouring lifecycle overrides.
		base.ViewDidAppear(animated);
	}

	/// <summary>
	/// Views the did disappear.
	/// </summary>
	public override void ViewDidDisappear(bool animated)
	{
		base.ViewDidDisappear(animated);
	}
}
