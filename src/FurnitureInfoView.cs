/*
 * Drives a panel for one furniture item: after binding, its labels, buttons and visibility flags
 * follow FurnitureViewModel properties. A tag-info panel is filled from the item's feature and
 * colour tag ids and is rebuilt whenever UpdateInfo changes. A once-per-second callback counts the
 * estimated sell time down while a sold-out booster is active.
 */
using UnityEngine;
using Cirrious.CrossCore.WeakSubscription;
using System;
using System.Linq.Expressions;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using SellaZo.Models.DB;

[MvxUnityView("Views/WorldOverlay/FurnitureInfoView")]
public class FurnitureInfoView : BaseView<FurnitureViewModel>
{
	public UIFollow Follow;
	public GameObject HighlightedView;
	public UIProgressBar ProgressBar;
	public GameObject NotShowActionButtonView;
	public GameObject SelectedView;

	public GameObject StockAvailableView;
	public GameObject NoStockView;
	public UILabel StockName;
	public UILabel Quantity;
	public UILabel Price;
	
	public UILabel SellTimeLabel;
	public UILabel FunctionalFurnitureTipLabel;
	public UILabel FurnitureName;

	public UIButton CheatOfflineSell;
	public UIButton CheatCleanUp;

	public UILabel CasualStyleScoreLabel;
	public UILabel ClassyStyleScoreLabel;
	public UILabel CuteStyleScoreLabel;

	public UIButton QuickSellButton;
	public UILabel QuickSellCost;
	public UISprite BoostedIcon;

	public StyleScore StyleScore1;
	public StyleScore StyleScore2;

	public UIButton InfoButton;
	public GameObject InfoContainer;
	public UILabel InfoText;

	protected override void Awake ()
	{
		base.Awake ();
		// Runs inside DelayBind because it needs the view model. Fallbacks cover paths that cannot
		// be resolved: with no product, OnSaleProductId falls back to 0, which hides
		// StockAvailableView, and Quantity reads "Qty 0". SellTimeLabel follows
		// HasFunctionalFurniture and FunctionalFurnitureTipLabel follows its negation, so exactly
		// one of them is active.
		this.DelayBind(_ =>
		{

			// hide Action button
			this.CreateBindingSet<FurnitureInfoView, FurnitureViewModel>()
			.Bind(NotShowActionButtonView).To(vm => vm.ShowActionButton).WithConversion(Converters.Not, null)
			
			.Bind(StockAvailableView).To(vm => vm.FurnitureNew.OnSaleProductId).WithFallback(0).WithConversion(Converters.GreaterThan, 0)
			.Bind(NoStockView).To(vm => vm.ShowNoStockView)
			.Bind(FurnitureName).To(vm => vm.FurnitureNew.FurnitureInfo.DisplayName)

			.Bind(StockName).To(vm => vm.FurnitureNew.UserFurniture.Product.Name).WithFallback(string.Empty)
			.Bind(Quantity).To(vm => vm.DisplayQuantity).WithFallback(0).WithConversion(Converters.StringFormat, "Qty {0}")
			.Bind(Price).To(vm => vm.SellPrice).WithFallback(0).WithConversion(Converters.StringFormat, "{0}")
			
			.Bind(SellTimeLabel).To(vm => vm.EstimatedSoldSecondsText)
			
			.Bind(((Component)SellTimeLabel).gameObject).For("active").To(vm => vm.HasFunctionalFurniture)
			.Bind(((Component)BoostedIcon).gameObject).For("active").To(vm => vm.IsBoostMode)
			.Bind(FunctionalFurnitureTipLabel).To(vm => vm.FunctionalFurnitureMessage)
			.Bind(((Component)FunctionalFurnitureTipLabel).gameObject).For("active").To(vm => vm.HasFunctionalFurniture).WithConversion(Converters.Not, null)

			// cheat
			.Bind(((Component)CheatOfflineSell).gameObject).To(vm => vm.UserDataService.UserData.IsCheating)
			.Bind(CheatOfflineSell).To(vm => vm.CheatOfflineSellCommand)
			.Bind(((Component)CheatCleanUp).gameObject).To(vm => vm.UserDataService.UserData.IsCheating)
			.Bind(CheatCleanUp).To(vm => vm.CheatCleanUpCommand)

			.Bind(QuickSellButton).To(vm => vm.QuickSellCommand)
			.Bind(QuickSellCost).To(vm => vm.QuickSellCost)
			
			.Apply();
			
			// The handler ignores the new value and rebuilds the tag text from scratch.
			AddDisposable(ViewModel.WeakSubscribe<bool>(() => ViewModel.UpdateInfo, (s,e) => { OnUpdateInfoChanged(); }));

			// Unity finds the callback by name, so renaming UpdateEstimatedSoldSeconds stops the
			// countdown. The first call comes after one second, then one every second.
			InvokeRepeating("UpdateEstimatedSoldSeconds", 1.0f, 1.0f);

			InfoContainer.SetActive(false);

			// The subscription reacts only to later changes, so the text is built once here for
			// the current state.
			OnUpdateInfoChanged();
		});
	}
	
	void OnUpdateInfoChanged()
	{
		// While tag info is locked, only the button is hidden; InfoText and InfoContainer keep
		// whatever state they had.
		if (!GameController.Instance.UserDataService.IsAssetTagInfoUnlocked)
		{
			InfoButton.gameObject.SetActive(false);
			return;
		}

		// Joins feature names and colour names with a space, and Trim drops that space when one
		// side is empty. For example, no feature names and "Red" give "Red", and two empty parts
		// give an empty text, which hides the button.
		InfoText.text = (ViewModel.UserDataService.GetFeatureTagNames(new int[] { ViewModel.FurnitureNew.FeatureTagId1, 
				ViewModel.FurnitureNew.FeatureTagId2, ViewModel.FurnitureNew.FeatureTagId3, ViewModel.FurnitureNew.FeatureTagId4, ViewModel.FurnitureNew.FeatureTagId5,
				ViewModel.FurnitureNew.FeatureTagId6 }) + " " + ViewModel.UserDataService.GetColorTagNames(new int[] { ViewModel.FurnitureNew.ColorTagId1, 
				ViewModel.FurnitureNew.ColorTagId2, ViewModel.FurnitureNew.ColorTagId3 })).Trim();
		// Shows the button when tag names exist and hides it otherwise.
		InfoButton.gameObject.SetActive(!string.IsNullOrEmpty(InfoText.text));
		// Also closes an open panel, since the hidden button can no longer toggle it.
		if (string.IsNullOrEmpty(InfoText.text))
		{
			InfoContainer.SetActive(false);
		}
	}

	public void OnInfoButtonClicked(bool value)
	{
		InfoContainer.SetActive(value);
	}
	
	private void UpdateEstimatedSoldSeconds()
	{
		if (ViewModel != null && GameController.Instance != null)
		{
			if (GameController.Instance.UserDataService.SoldOutBoosterRemainTime > 0 && ViewModel.EstimatedSoldSeconds > 0.0f)
			{
				// Counts down only while the booster has time left and the estimate is still
				// positive; for example, 3 ticks to 2, then 1, then 0, and then stays there.
				ViewModel.EstimatedSoldSeconds -= 1.0f;
			}
		}
	}
}
