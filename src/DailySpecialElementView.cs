/*
 * Drives one daily-special shop cell. It binds prices, thumbnails and buy/select commands to its
 * view model, and subscribes to the sold, wearing and previewing flags. Those flags route through
 * OnStateChanged, OnWearingChanged and OnPreviewingChanged. The wearing paths converge in
 * UpdateUIBehaviour, which decides whether info buttons, the worn marker and the info panel
 * appear. The info panel's text comes from the user data service's feature and color tag names for
 * the dress-up item. Binding is deferred through DelayBind, so every handler assumes ViewModel is
 * already set.
 */
using UnityEngine;
using System;
using DG.Tweening;
using Cirrious.CrossCore.Converters;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Unity.Views;
using EvdaFen.MvvmCross.ViewModels;
using SellaZo.Models.DB;

public class DailySpecialElementView : BaseCollectionViewCell<DailySpecialElementViewModel>
{
	public UITexture TodayOnlyItemTexture;
	public UITexture OnSaleItemTexture;
	public UITexture TodayOnlyCollectionTexture;
	public UITexture OnSaleCollectionTexture;
	public UIButton BuyBtn;
	public UIButton AssetButton;
	public UISprite CurrencyIcon;
	public UISprite OldCurrencyIcon;
	public UISprite WornSprite;
	public UILabel OldPriceLabel;
	public UILabel PriceLabel;
	public UILabel DiscountLabel;
	public GameObject TodayOnlyContainer;
	public GameObject OnSaleContainer;
	public GameObject OldPriceContainer;
	public UIGrid OldPriceGrid;
	public UITable BottomTable;
	public UISprite SplitSprite;
	public UISprite BuyBtnSprite;
	public GameObject DownloadContainer;
	public UISprite DownloadSprite;

	//FreeItem
	public GameObject FreeContainer;

	public GameObject CostContainer;


    [Header("Infos")]
    public UIButton[] InfoButtons;
	public GameObject InfoContainer;
	public UISprite InfoBG;
	public UILabel InfoName;
	public UILabel InfoText;

	/// <summary>
	/// Set by OnUpdateInfoChanged and true only if the last refresh found a dress-up object;
	/// EnableInfo reads it before refreshing again.
	/// </summary>
	private bool IsUpdatedInfo = false;
	private bool IsInfoInited = false;
	private bool IsCheckedWear = false;
	/// <summary>
	/// Stays false until the first EnableInfo call, so that first call refreshes text without
	/// showing the container.
	/// </summary>
	private bool _InitedInfo = false;

	/// <summary>
	/// Runs every frame. An empty thumbnail keeps the active item texture invisible. Otherwise a
	/// new tween is started toward full alpha.
	/// </summary>
	public void Update()
	{
		var ItemTexture = this.ViewModel.IsTodayOnly ? this.TodayOnlyItemTexture : this.OnSaleItemTexture;
		var isNull = ItemTexture.mainTexture == null;
		if (isNull)
		{
			ItemTexture.alpha = 0;
			return;
		}

		if (this.ViewModel.DressupObject != null)
		{
			ItemTexture.MakePixelPerfect();
		}
		// Linear tween from the current alpha to 1 over 0.2 seconds.
		DOTween.To(() => {
			return ItemTexture.alpha;
		}, x => {
			ItemTexture.alpha = x;
		}, 1, 0.2f).SetEase(Ease.Linear).Play();
	}

	protected override void Awake()
	{
		base.Awake();
		// Binding waits until a view model is attached, because BindViewModel dereferences
		// ViewModel throughout.
		this.DelayBind(this.BindViewModel);
	}

	/// <summary>
	/// In the dress-up view, wearing is asked of the dress-up view model and reads
	/// DressupObject.UnlockType, so DressupObject must be non-null there.
	/// </summary>
	private void
	OnPreviewingChanged()
	{
		var isWearing = false;

		if (this.ViewModel.IsInDressupView)
			isWearing = this.ViewModel.getDressupViewModel().IsWearing(this.ViewModel.DressupItem, this.ViewModel.DressupObject.UnlockType, this.ViewModel.DressupObject.UnlockId);

		isWearing = isWearing || this.ViewModel.IsPreviewing;
		ViewModel.Update();
		// The UI is rebuilt only when the worn marker's visibility would actually flip.
		if (WornSprite.gameObject.activeSelf != isWearing)
		{
			UpdateUIBehaviour(isWearing);
			this.BottomTable.Reposition();
		}
		ViewModel.Update();
	}

	private void OnWearingChanged()
	{
		var isWearing = this.ViewModel.IsWearing || this.ViewModel.IsPreviewing;
		UpdateUIBehaviour(isWearing);
		this.BottomTable.Reposition();
	}

	/// <summary>
	/// Info buttons need all three conditions: tag info unlocked, the item sold, and the item worn.
	/// For unsold items, wearing opens the info panel and not wearing closes it.
	/// </summary>
	private void UpdateUIBehaviour(bool isWearing = false)
	{
		var showInfoButton = GameController.Instance.UserDataService.IsAssetTagInfoUnlocked && this.ViewModel.IsSold && isWearing;

		foreach (var InfoButton in InfoButtons)
			InfoButton.gameObject.SetActive(showInfoButton);

		// Whenever the buttons are hidden, the info text is still refreshed, so it is current if
		// they reappear.
		if (!showInfoButton)
		{
			this.OnUpdateInfoChanged();
		}

		// The whitebox marker is used only for sold items inside a dress-up view.
		WornSprite.spriteName = (this.ViewModel.IsSold && this.ViewModel.getDressupViewModel() != null) ? "whitebox" : "none";
		WornSprite.gameObject.SetActive(isWearing);
		if (this.ViewModel.IsSold == false)
		{
			if (isWearing)
			{
				EnableInfo();
			}
			else
			{
				DisableInfo();
			}
		}

		IsCheckedWear = true;
	}

	/// <summary>
	/// Today-only and on-sale containers are mutually exclusive. Sold items lose the buy button and
	/// the old-price row.
	/// </summary>
	private void OnStateChanged()
	{
		this.TodayOnlyContainer.SetActive(this.ViewModel.IsTodayOnly);
		this.OnSaleContainer.SetActive(!this.ViewModel.IsTodayOnly);

		this.CurrencyIcon.spriteName = GameController.Instance.GetCurrencySpriteName(this.ViewModel.CurrencyType);
		this.OldCurrencyIcon.spriteName = GameController.Instance.GetCurrencySpriteName(this.ViewModel.CurrencyType);

		this.BuyBtn.gameObject.SetActive(!this.ViewModel.IsSold);

		this.OldPriceContainer.SetActive(!this.ViewModel.IsSold);
		this.OldPriceGrid.Reposition();

		// The split sprite shows only for on-sale items in the dress-up view.
		this.SplitSprite.gameObject.SetActive(this.ViewModel.IsInDressupView && !this.ViewModel.IsTodayOnly);
	}

	private void OnTodayOnlyCollectionSpriteNameChanged()
	{
		if (!string.IsNullOrEmpty(this.ViewModel.ItemCollectionThumbnail))
		{
			// Freeing the aspect ratio lets MakePixelPerfect apply the native size; locking it to
			// height then scales width with the fixed height. Example: native 140x100 becomes
			// 98x70.
			this.TodayOnlyCollectionTexture.keepAspectRatio = UIWidget.AspectRatioSource.Free;
			this.TodayOnlyCollectionTexture.MakePixelPerfect();
			this.TodayOnlyCollectionTexture.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
			this.TodayOnlyCollectionTexture.height = 70;
			this.TodayOnlyCollectionTexture.MarkAsChanged();
		}
	}

	private void OnOnSaleCollectionSpriteNameChanged()
	{
		if (!string.IsNullOrEmpty(this.ViewModel.ItemCollectionThumbnail))
		{
			this.OnSaleCollectionTexture.keepAspectRatio = UIWidget.AspectRatioSource.Free;
			this.OnSaleCollectionTexture.MakePixelPerfect();
			this.OnSaleCollectionTexture.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
			this.OnSaleCollectionTexture.height = 70;
			this.OnSaleCollectionTexture.MarkAsChanged();
		}
	}

	/// <summary>
	/// Clears both labels first, so a missing dress-up object leaves them empty rather than stale.
	/// </summary>
	private void OnUpdateInfoChanged()
	{	
		this.InfoText.text = string.Empty;
        this.InfoName.text = string.Empty;

        if (this.ViewModel.DressupObject != null) {
			this.InfoName.text = this.ViewModel.Name;
            var item = this.ViewModel.UserDataService.GetItem(this.ViewModel.DressupObject.GetItemId());
			this.UpdateInfoText(item);
		}else{
			Debug.LogError("DressupObject  is null" );
		}

		IsUpdatedInfo = this.ViewModel.DressupObject != null;
	}


	/// <summary>
	/// Feature names and color names are joined with a space and trimmed, so an empty side leaves
	/// no stray space. Example: "Casual" plus "" gives "Casual".
	/// </summary>
	private void UpdateInfoText(Item item)
	{
			if (item != null)
            {
                this.InfoText.text = (this.ViewModel.UserDataService.GetFeatureTagNames(new int[] {
                        item.FeatureTagId1,
                        item.FeatureTagId2,
                        item.FeatureTagId3,
                        item.FeatureTagId4,
                        item.FeatureTagId5,
                        item.FeatureTagId6,
                    }) + " " + this.ViewModel.UserDataService.GetColorTagNames(new int[] {
                        item.ColorTagId1,
                        item.ColorTagId2,
                        item.ColorTagId3
                    })).Trim();
            }
            else
            {
                // Poses and expressions without an item are left with empty text. Other kinds hide
                // the info buttons and close the panel.
                if (
                    this.ViewModel.DressupObject.UnlockType != UnlockTypeEnum.Pose
                    && this.ViewModel.DressupObject.UnlockType != UnlockTypeEnum.Expression
                    )
                {
                    Debug.LogError("Item null");
                    foreach (var InfoButton in this.InfoButtons)
                        InfoButton.gameObject.SetActive(false);

                    this.DisableInfo();
                }
            }

	}


	/// <summary>
	/// Requires DressupObject non-null, since it clears IsShowingInfo unconditionally.
	/// </summary>
	public void DisableInfo()
	{
		this.InfoContainer.SetActive(false); 
		this.ViewModel.DressupObject.IsShowingInfo = false;

        // For an unsold item in the dress-up view that is still worn or previewed, closing the
        // info also runs the select command.
        if (
            false == ViewModel.IsSold
            && ViewModel.getDressupViewModel() != null
            && (ViewModel.IsWearing || ViewModel.IsPreviewing)
            )
        {
            this.ViewModel.SelectProductCommand.Execute(null);
        }
    }

	public void EnableInfo()
	{

		// The container opens only from the second call onward, and only if the previous refresh
		// found a dress-up object; each call then refreshes the text.
		if (IsUpdatedInfo && _InitedInfo) {
			InfoContainer.SetActive (true);
			this.ViewModel.DressupObject.IsShowingInfo = true;
		}
		
		_InitedInfo = true;
		this.OnUpdateInfoChanged ();
	}

	private void BindViewModel()
	{
		// These widget change events re-fit the collection thumbnails whenever their texture
		// changes.
		TodayOnlyCollectionTexture.onChange += OnTodayOnlyCollectionSpriteNameChanged;
		OnSaleCollectionTexture.onChange += OnOnSaleCollectionSpriteNameChanged;

		var set = this.CreateBindingSet<DailySpecialElementView, DailySpecialElementViewModel>();
		set.Bind(this.BuyBtn).To(vm => vm.BuyCommand);
		set.Bind(this.AssetButton).To(vm => vm.SelectProductCommand);
		set.Bind(this.TodayOnlyItemTexture).To(vm => vm.ItemThumbnail);
		set.Bind(this.OnSaleItemTexture).To(vm => vm.ItemThumbnail);
		set.Bind(this.TodayOnlyCollectionTexture).To(vm => vm.ItemCollectionThumbnail);
		set.Bind(this.OnSaleCollectionTexture).To(vm => vm.ItemCollectionThumbnail);
		set.Bind(this.DiscountLabel).To(vm => vm.Discount).WithConversion(Converters.StringFormat, "{0}% off");
		set.Bind(this.OldPriceLabel).To(vm => vm.Cost);
		set.Bind(this.PriceLabel).To(vm => vm.DiscountCost);
		// EqualTo false inverts IsFree, so exactly one of the cost and free containers is active.
		set.Bind(this.CostContainer.gameObject).For("active").To(vm => vm.IsFree).WithConversion(Converters.EqualTo, false);
		set.Bind(this.FreeContainer.gameObject).For("active").To(vm => vm.IsFree);

		set.Apply();

		// Subscriptions are registered as disposables so they are released with the view.
		this.AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsSold, (s, e) =>
			{
				this.OnStateChanged();
			}));

		this.AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsWearing, (s, e) =>
			{
				this.OnWearingChanged();
			}));

		this.AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsPreviewing, (s, e) =>
			{
				this.OnPreviewingChanged();
			}));

		// Initial passes make the UI match the current flags before any change notification
		// arrives.
		this.OnStateChanged();
		this.OnWearingChanged();
		this.OnPreviewingChanged();

		// Outside the dress-up view, the buy, download and info backgrounds are widened to 170.
		if (!this.ViewModel.IsInDressupView)
		{
			if (this.BuyBtnSprite)
				this.BuyBtnSprite.width = 170;

			if (this.DownloadSprite)
				this.DownloadSprite.width = 170;

			if (this.InfoBG)
				this.InfoBG.width = 170;
		}

		// Final reset: hides the info buttons and the worn marker, and for unsold items closes the
		// info. The container is then forced hidden, and the marker name is reapplied.
		UpdateUIBehaviour(false);
		InfoContainer.SetActive(false);
		this.DownloadContainer.SetActive(ViewModel.isDownloading);
		this.WornSprite.spriteName = (this.ViewModel.IsSold && this.ViewModel.getDressupViewModel() != null) ? "whitebox" : "none";
	}
}
