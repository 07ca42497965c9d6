/*
 * Drives one cell of a decoration item grid, keeping its widgets in step with a
 * DecorateElementViewModel. Awake waits for a view model, then binds labels, sprites, textures and
 * buttons to its properties and subscribes weakly to State and ShowUnlockButton. OnStateChanged
 * picks which groups are visible for each DecorateElementState, and OnShowUnlockButtonChanged
 * controls whether the info button can be used. EnableInfo fills the info panel's name and tag
 * text by testing the displayed object's runtime type, then shows the panel; DisableInfo hides it.
 */
using System;
using System.ComponentModel;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using UnityEngine;


public class DecorateElementView : BaseCollectionViewCell
{
	public UILabel QuantityLabel;
	public UILabel MaxQuantityLabel;
	public UILabel LockedLabel;
	public UILabel UniqueBoutiqueNameLabel;

	public UISprite FrameSprite;
	public UISprite SelectedSprite;
	public UISprite LockedSprite;
	public UISprite GemSprite;
	public UISprite CoinSprite;

	public UIButton FurnitureButton;

	public GameObject LockedGroup;
	public GameObject DownloadingGroup;
	public GameObject MaxQuantityGroup;
	public UITexture FurnitureTexture;
	public UISprite HiddenSprite;
	public UISprite ImageCollection;
	public UITexture TextureCollection;
	public UILabel CheatNameLevelLabel;

	public UIButton CloseInfoButton;
	public UIButton InfoButton;
	public GameObject InfoContainer;
	public UILabel InfoName;
	public UILabel InfoText;

	public UIButton ButtonUnlock;
	public UILabel LabelUnlockCost;
	public UISprite UnlockGemSprite;
	public UISprite UnlockCoinSprite;
	
	public UISprite ImageDesignHeader;
	public UISprite ImageDesignBg;

	public UISprite ImageCostBg;
	public UILabel BuyCostLabel;


	public UILabel ExistingCount;

	/// <summary>
	/// Dark gray, with each channel at 71/255 (about 0.278). CanBuy uses it for the cost text on a
	/// white cost background, and NotDesigned swaps the two.
	/// </summary>
	public readonly Color BG_COLOR = new Color(71f/255,71f/255, 71f/255);

	public GameObject TimeLimitedGroup;
	public UILabel TimeLimitedLabel;

	public UISprite NewItemSprite;

	/// <summary>
	/// Set to true at the end of every OnUpdateInfoChanged call, whether or not the display
	/// object's type matched. No code in this class sets it back to false.
	/// </summary>
	private bool IsUpdatedInfo;

	/// <summary>
	/// Hides the base property behind a typed cast. The getter throws InvalidCastException if the
	/// base holds a view model of another type, and returns null if none is set.
	/// </summary>
	public new DecorateElementViewModel ViewModel
	{
		get { return (DecorateElementViewModel) base.ViewModel; }
		set { base.ViewModel = value; }
	}

	/// <summary>
	/// Both labels are cleared first, so a null or unsupported displayObject leaves them empty
	/// rather than showing the previous item's text. The type tests run in order: wallpaper, then
	/// floor tile, then furniture.
	/// </summary>
	private void OnUpdateInfoChanged()
	{
		InfoText.text = string.Empty;
		InfoName.text = string.Empty;
		if (ViewModel.displayObject!=null)
		{
			var wallpaperObj = ViewModel.displayObject as OmgWallpaper;
			if (wallpaperObj != null)
			{
				UpdateInfoText(wallpaperObj);
			}
			else
			{
				var floorTileObj = ViewModel.displayObject as OmgFloorTile;
				if (floorTileObj != null)
				{
					UpdateInfoText(floorTileObj);
				}else
				{
					var furitureObj = ViewModel.displayObject as SellaZo.Services.OmgDisplayFurniture;
					if (furitureObj != null)
					{
						UpdateInfoText(furitureObj);
					}else				
					{
						Debug.LogError("displayObject has not supported type");
					}
				}
			}
		}else				
		{
			Debug.LogError("displayObject  is null");
		}
		IsUpdatedInfo = true;
	}

	/// <summary>
	/// Joins the names for six feature tag ids and three color tag ids with a space, then trims the
	/// result. If the color names come back empty, the feature names show with no trailing space.
	/// This overload reaches the service through the view model.
	/// </summary>
	void UpdateInfoText(SellaZo.Services.OmgDisplayFurniture displayFurniture)
	{
		InfoName.text = displayFurniture.FurnitureInfo.DisplayName;
		InfoText.text = (ViewModel.UserDataService.GetFeatureTagNames(new int[] {
			displayFurniture.FurnitureInfo.FeatureTagId1,
			displayFurniture.FurnitureInfo.FeatureTagId2,
			displayFurniture.FurnitureInfo.FeatureTagId3,
			displayFurniture.FurnitureInfo.FeatureTagId4,
			displayFurniture.FurnitureInfo.FeatureTagId5,
			displayFurniture.FurnitureInfo.FeatureTagId6
		}) + " " + ViewModel.UserDataService.GetColorTagNames(new int[] {
			displayFurniture.FurnitureInfo.ColorTagId1,
			displayFurniture.FurnitureInfo.ColorTagId2,
			displayFurniture.FurnitureInfo.ColorTagId3
				
		})).Trim();
	}

	/// <summary>
	/// Same layout as the furniture overload, but it reads the tag names through
	/// GameController.Instance.UserDataService.
	/// </summary>
	void UpdateInfoText(OmgWallpaper wallpaper)
	{
		InfoName.text = wallpaper.Wallpaper.DisplayName;
		InfoText.text = (GameController.Instance.UserDataService.GetFeatureTagNames(new int[] {
			wallpaper.Wallpaper.FeatureTagId1,
			wallpaper.Wallpaper.FeatureTagId2,
			wallpaper.Wallpaper.FeatureTagId3,
			wallpaper.Wallpaper.FeatureTagId4,
			wallpaper.Wallpaper.FeatureTagId5,
			wallpaper.Wallpaper.FeatureTagId6
		}) + " " + GameController.Instance.UserDataService.GetColorTagNames(new int[] {
			wallpaper.Wallpaper.ColorTagId1,
			wallpaper.Wallpaper.ColorTagId2,
			wallpaper.Wallpaper.ColorTagId3
				
		})).Trim();
	}

	/// <summary>
	/// Same layout again, for floor tiles, using the tag ids on FloorTile.
	/// </summary>
	void UpdateInfoText(OmgFloorTile floorTile)
	{
		InfoName.text = floorTile.FloorTile.DisplayName;
		InfoText.text = (GameController.Instance.UserDataService.GetFeatureTagNames(new int[] {
			floorTile.FloorTile.FeatureTagId1,
			floorTile.FloorTile.FeatureTagId2,
			floorTile.FloorTile.FeatureTagId3,
			floorTile.FloorTile.FeatureTagId4,
			floorTile.FloorTile.FeatureTagId5,
			floorTile.FloorTile.FeatureTagId6
		}) + " " + GameController.Instance.UserDataService.GetColorTagNames(new int[] {
			floorTile.FloorTile.ColorTagId1,
			floorTile.FloorTile.ColorTagId2,
			floorTile.FloorTile.ColorTagId3
				
		})).Trim();
	}

	public void DisableInfo()
	{
		InfoContainer.SetActive(false);
	}

	/// <summary>
	/// The text is rebuilt on every call, so reopening the panel reflects the current display
	/// object.
	/// </summary>
	public void EnableInfo()
	{
		// The text is filled before this check, so IsUpdatedInfo is already set and the panel
		// shows on the first call.
		OnUpdateInfoChanged();
		if(IsUpdatedInfo)
		{
			InfoContainer.SetActive(true);
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// DelayBind runs this block once a data context is available, which is why ViewModel can
		// be used directly inside it.
		this.DelayBind(() =>
		{
			var bindingSet = this.CreateBindingSet<DecorateElementView, DecorateElementViewModel>();
			
			bindingSet.Bind(QuantityLabel).To(vm => vm.StockAvailable);
			bindingSet.Bind(BuyCostLabel).To(vm => vm.Cost);
			// The gem/coin and selected/frame sprites are bound to the same boolean, with
			// Converters.Not on one of each pair. That way exactly one sprite of each pair is
			// active.
			bindingSet.Bind(GemSprite.gameObject).For("active").To(vm => vm.IsGemItem);
			bindingSet.Bind(CoinSprite.gameObject).For("active").To(vm => vm.IsGemItem).WithConversion(Converters.Not);
			bindingSet.Bind(SelectedSprite.gameObject).For("active").To(vm => vm.IsSelected);
			bindingSet.Bind(FrameSprite.gameObject).For("active").To(vm => vm.IsSelected).WithConversion(Converters.Not);
			bindingSet.Bind(LockedLabel).To(vm => vm.LockMessage);
			bindingSet.Bind(UnlockGemSprite.gameObject).For("active").To(vm => vm.IsGemUnlockItem);
			bindingSet.Bind(UnlockCoinSprite.gameObject).For("active").To(vm => vm.IsGemUnlockItem).WithConversion(Converters.Not);
			bindingSet.Bind(UniqueBoutiqueNameLabel).To(vm => vm.UniqueboutiqueName);
			bindingSet.Bind(FurnitureTexture).To(vm => vm.Thumbnail);
			bindingSet.Bind(ExistingCount.gameObject).For("active").To(vm => vm.IsExistingCountShow);
			// The format string is passed as the converter parameter. The binding on the line
			// above controls whether the label is shown at all.
			bindingSet.Bind(ExistingCount).To(vm => vm.ExistingCount).WithConversion(Converters.QtyTextConverter, "Qty x{0}");
			bindingSet.Bind(FurnitureButton).To(vm =>vm.OnSelectedCommand);
			bindingSet.Bind(ButtonUnlock.gameObject).For("active").To(vm => vm.ShowUnlockButton);
			bindingSet.Bind(ButtonUnlock).To(vm => vm.UnlockCommand);
			bindingSet.Bind(LabelUnlockCost).To(vm => vm.UnlockCost);
			bindingSet.Bind(TextureCollection).To(vm => vm.CollectionSpriteName);
			bindingSet.Bind(TimeLimitedGroup.gameObject).For("active").To(vm=>vm.IsTimeLimited);
			bindingSet.Bind(NewItemSprite.gameObject).For("active").To(vm => vm.IsNewItem);
			// The bound path goes through UserDataService.UserData, so the cheat label follows
			// that nested flag.
			bindingSet.Bind(CheatNameLevelLabel.gameObject).For("active").To(vm=>vm.UserDataService.UserData.IsCheating);
			bindingSet.Bind(CheatNameLevelLabel).To(vm =>vm.CheatInfo);
			bindingSet.Apply();

			// The subscriptions are weak, so the view model does not keep this cell alive. They
			// are registered with AddDisposable so they end with the cell.
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.State, OnStateChanged));
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowUnlockButton, (d,v) =>
			{
				OnShowUnlockButtonChanged();
			}));
			
			// The subscriptions only react to later changes. So the current values are applied
			// once by hand here: the info panel starts closed, and both handlers are called
			// directly.
			TimeLimitedLabel.text = UserDataService.TimeLimitedLabel;
			InfoContainer.SetActive(false);
			OnShowUnlockButtonChanged();
			OnStateChanged(ViewModel, null);
		});
	}

	/// <summary>
	/// Tints the new-item marker red. Its visibility is still controlled by the IsNewItem binding.
	/// </summary>
	public void OnUnlockChange()
	{
		NewItemSprite.color = Color.red;
	}


	/// <summary>
	/// While asset tag info is locked, the info button stays hidden and the method returns early,
	/// leaving InfoContainer as it was. Otherwise the button is visible exactly when
	/// ShowUnlockButton is true, and hiding it also closes an open info panel.
	/// </summary>
	private void OnShowUnlockButtonChanged()
	{
		if (!GameController.Instance.UserDataService.IsAssetTagInfoUnlocked)
		{
			InfoButton.gameObject.SetActive(false);
			return;
		}
		InfoButton.gameObject.SetActive(ViewModel.ShowUnlockButton);
		if (!ViewModel.ShowUnlockButton)
		{
			InfoContainer.SetActive(false);
		}
	}
	
	/// <summary>
	/// DownloadingGroup is hidden first, so only the Hidden case can turn it back on. Each case
	/// sets every group explicitly, so moving between states leaves nothing stale behind. A State
	/// value with no case changes nothing beyond hiding DownloadingGroup.
	/// </summary>
	public void OnStateChanged(object sender, PropertyChangedEventArgs e)
	{
		DownloadingGroup.gameObject.SetActive(false);

		switch (ViewModel.State)
		{
			case DecorateElementState.CanBuy:
				BuyCostLabel.gameObject.SetActive(true);

				QuantityLabel.gameObject.SetActive(false);
				MaxQuantityGroup.SetActive(false);

				

				LockedGroup.SetActive(false);
				HiddenSprite.gameObject.SetActive(false);
				FurnitureTexture.gameObject.SetActive(true);

				ImageDesignHeader.gameObject.SetActive(false);
				ImageDesignBg.gameObject.SetActive(false);

				// Only CanBuy and NotDesigned set the cost colors; the other states hide the cost
				// label, so its color doesn't matter there. For example, moving from NotDesigned
				// to CanBuy swaps back to dark text on a white background.
				BuyCostLabel.color = BG_COLOR;
				ImageCostBg.color = Color.white;
				break;

			// The max-quantity group replaces both the cost label and the quantity label.
			case DecorateElementState.MaxQuantity:
				BuyCostLabel.gameObject.SetActive(false);

				QuantityLabel.gameObject.SetActive(false);
				MaxQuantityGroup.SetActive(true);
				LockedGroup.SetActive(false);
				HiddenSprite.gameObject.SetActive(false);
				FurnitureTexture.gameObject.SetActive(true);

				ImageDesignHeader.gameObject.SetActive(false);
				ImageDesignBg.gameObject.SetActive(false);
				break;

			case DecorateElementState.HaveStock:
				BuyCostLabel.gameObject.SetActive(false);

				QuantityLabel.gameObject.SetActive(true);
				MaxQuantityGroup.SetActive(false);

				

				LockedGroup.SetActive(false);
				HiddenSprite.gameObject.SetActive(false);
				FurnitureTexture.gameObject.SetActive(true);

				ImageDesignHeader.gameObject.SetActive(false);
				ImageDesignBg.gameObject.SetActive(false);
				break;

			// The locked group is shown over the thumbnail, and the thumbnail stays visible.
			case DecorateElementState.Locked:
				BuyCostLabel.gameObject.SetActive(false);

				QuantityLabel.gameObject.SetActive(false);
				MaxQuantityGroup.SetActive(false);

				

				LockedGroup.SetActive(true);
				HiddenSprite.gameObject.SetActive(false);
				FurnitureTexture.gameObject.SetActive(true);

				ImageDesignHeader.gameObject.SetActive(false);
				ImageDesignBg.gameObject.SetActive(false);
				break;
			// NotDesigned is the only state that shows the design header and background. It also
			// inverts the cost colors: white text on the dark background.
			case DecorateElementState.NotDesigned:
				BuyCostLabel.gameObject.SetActive(true);

				QuantityLabel.gameObject.SetActive(false);
				MaxQuantityGroup.SetActive(false);

				

				LockedGroup.SetActive(false);
				HiddenSprite.gameObject.SetActive(false);
				FurnitureTexture.gameObject.SetActive(true);

				ImageDesignHeader.gameObject.SetActive(true);
				ImageDesignBg.gameObject.SetActive(true);
				BuyCostLabel.color = Color.white;
				ImageCostBg.color = BG_COLOR;
				break;
			
			case DecorateElementState.Designed:
				BuyCostLabel.gameObject.SetActive(false);

				QuantityLabel.gameObject.SetActive(false);
				MaxQuantityGroup.SetActive(false);

				

				LockedGroup.SetActive(false);
				HiddenSprite.gameObject.SetActive(false);
				FurnitureTexture.gameObject.SetActive(true);

				ImageDesignHeader.gameObject.SetActive(false);
				ImageDesignBg.gameObject.SetActive(false);
				break;

			// The thumbnail is swapped for the hidden sprite. While IsDownloading is true, the
			// downloading group takes the locked group's place. IsDownloading is read only when
			// State changes, not bound.
			case DecorateElementState.Hidden:
				BuyCostLabel.gameObject.SetActive(false);

				QuantityLabel.gameObject.SetActive(false);
				MaxQuantityGroup.SetActive(false);


				if (!ViewModel.IsDownloading)
				{
					LockedGroup.gameObject.SetActive(true);
					DownloadingGroup.gameObject.SetActive(false);
				}
				else
				{
					LockedGroup.gameObject.SetActive(false);
					DownloadingGroup.gameObject.SetActive(true);
				}

				HiddenSprite.gameObject.SetActive(true);
				FurnitureTexture.gameObject.SetActive(false);

				ImageDesignHeader.gameObject.SetActive(false);
				ImageDesignBg.gameObject.SetActive(false);
				break;
		}
	}

	

	/// <summary>
	/// Nothing is released here beyond what the base class handles. The subscriptions added in
	/// Awake were registered with AddDisposable.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
		}
		base.Dispose(disposing);
	}
}
