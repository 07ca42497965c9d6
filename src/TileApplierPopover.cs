/*
 * Shows a popover for a floor tile or wallpaper. Its buttons run the TileApplierViewModel's apply,
 * expand, rotate and cancel commands, and the rotate button, cancel button and total cost label
 * show or hide with view-model flags. Whenever UpdateInfo changes, the tag-info text is rebuilt
 * from the tile's feature and colour tag ids, using the wallpaper or floor-tile overload according
 * to the runtime type of TileObject.
 */
using UnityEngine;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Unity.Views;
using SellaZo.Models.DB;

[MvxUnityView("Views/WorldOverlay/TileApplierPopover")]
public class TileApplierPopover : BaseView<TileApplierViewModel>
{
	public UIFollow Follow;

	public UIButton ApplyButton;
	public UIButton RotateButton;
	public UIButton CancelButton;

	public UIButton ExpandAllButton;
	
	public UILabel TotalCostLabel;
	
	public UILabel NameLabel;
	
	public UIButton InfoButton;
	public GameObject InfoContainer;
	public UILabel InfoText;

	protected override void Awake () {

       base.Awake();

       this.DelayBind(_ => {
				
			// TotalCostLabel reads "Total: {0}" and is active only while IsBuy is true.
			this.CreateBindingSet<TileApplierPopover, TileApplierViewModel>()
				.Bind(ApplyButton).To(x=>x.ApplyCommand)
				.Bind(ExpandAllButton).To(x=>x.ExpandAllCommand)
				.Bind(((Component)RotateButton).gameObject).For("active").To(x=>x.ShowRotateButton)
				.Bind(((Component)CancelButton).gameObject).For("active").To(x=>x.ShowCancelButton)
				.Bind(RotateButton).To(x=>x.RotateCommand)
				.Bind(CancelButton).To(x=>x.CancelCommand)
				.Bind(NameLabel).To(x=>x.TileName)
				.Bind(TotalCostLabel).To(x=>x.TotalCost).WithConversion(Converters.StringFormat,"Total: {0}")
				.Bind(((Component)TotalCostLabel).gameObject).For("active").To(x=>x.IsBuy)
				.Apply();

			AddDisposable(ViewModel.WeakSubscribe<bool>(() => ViewModel.UpdateInfo, (s,e) => { OnUpdateInfoChanged(); }));

			// The panel starts closed and is then refreshed once for the current state, because
			// the subscription above fires only on later changes.
			InfoContainer.SetActive (false);
			
			OnUpdateInfoChanged();
		});
	}

	public void SetIsWallpaper(bool isWallpaper)
	{
	}

	void OnUpdateInfoChanged()
	{
		// The text is cleared first, so a null TileObject, or one that is neither type, leaves the
		// text empty and hides the button.
		InfoText.text = string.Empty;

		if (ViewModel.TileObject != null)
		{
			if (ViewModel.TileObject is OmgWallpaper)
			{
				UpdateInfoText((OmgWallpaper) ViewModel.TileObject);
			}
			if (ViewModel.TileObject is OmgFloorTile)
			{
				UpdateInfoText((OmgFloorTile) ViewModel.TileObject);
			}
		}

		// Hidden when tag info is locked or there are no tags, and shown otherwise.
		InfoButton.gameObject.SetActive(GameController.Instance.UserDataService.IsAssetTagInfoUnlocked && !string.IsNullOrEmpty(InfoText.text));
		// Unlike FurnitureInfoView, the text is rebuilt even while tag info is locked; the lock
		// only hides the button and the panel.
		if (!GameController.Instance.UserDataService.IsAssetTagInfoUnlocked || string.IsNullOrEmpty(InfoText.text))
		{
			InfoContainer.SetActive(false);
		}
	}

	private void UpdateInfoText(OmgWallpaper wallpaper)
	{
		// Feature names and colour names are joined by a space and then trimmed, so a wallpaper
		// with only colour tags shows just the colour names.
		InfoText.text = (GameController.Instance.UserDataService.GetFeatureTagNames(new int[] { wallpaper.Wallpaper.FeatureTagId1,
				wallpaper.Wallpaper.FeatureTagId2, wallpaper.Wallpaper.FeatureTagId3, wallpaper.Wallpaper.FeatureTagId4, wallpaper.Wallpaper.FeatureTagId5,
				wallpaper.Wallpaper.FeatureTagId6 }) + " " + GameController.Instance.UserDataService.GetColorTagNames(new int[] { wallpaper.Wallpaper.ColorTagId1, 
				wallpaper.Wallpaper.ColorTagId2, wallpaper.Wallpaper.ColorTagId3 })).Trim();
	}

	private void UpdateInfoText(OmgFloorTile floorTile)
	{
		// Uses the same layout as the wallpaper overload, but reads the ids from FloorTile instead
		// of Wallpaper.
		InfoText.text = (GameController.Instance.UserDataService.GetFeatureTagNames(new int[] { floorTile.FloorTile.FeatureTagId1,
				floorTile.FloorTile.FeatureTagId2, floorTile.FloorTile.FeatureTagId3, floorTile.FloorTile.FeatureTagId4, floorTile.FloorTile.FeatureTagId5,
				floorTile.FloorTile.FeatureTagId6 }) + " " + GameController.Instance.UserDataService.GetColorTagNames(new int[] { floorTile.FloorTile.ColorTagId1, 
				floorTile.FloorTile.ColorTagId2, floorTile.FloorTile.ColorTagId3 })).Trim();
	}

	public void OnInfoButtonClicked(bool value)
	{
		InfoContainer.SetActive(value);
	}
}
