/*
 * Turns one deal content record, from either a special deal or a reward deal set, into display
 * fields for a list row: thumbnail, name and a tag line. The constructor looks up the referenced
 * asset by its type string and id and copies what it needs into the bindable properties. GetTag
 * builds the tag text for asset types that carry feature and color tag ids.
 * DealReviewPanelViewModel creates one instance per content row.
 */
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Plugins.Messenger;
using System;
using SellaZo.Models.DB;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;

public class DealElementViewModel : BaseViewModel
{
	public IDecorationElement displayObject;
	public IDressupObject dressupObject;

    public DealElementViewModel(int index, UserDataService userDataService, SellaZo.Models.DB.SpecialDealContent SpecialDealContent, SellaZo.Models.DB.RewardDealSetContent RewardDealContent)
    {
		// Special deal content wins when both are given. If both are null, or the type string
		// matches no case, Name, Info and ItemThumbnail stay null.
		if (SpecialDealContent != null)
		{
			// Type strings must match these lowercase names exactly, because a C# switch on a
			// string compares ordinally and case-sensitively.
			switch (SpecialDealContent.UnlockType)
			{
				case "furniture":
				{
					SellaZo.Models.DB.Furniture furniture = UserDataService.GetFurniture (SpecialDealContent.UnlockId);
					ItemThumbnail = UserDataService.GetFurnitureThumbnail (furniture.FurnitureId);
					Name = furniture.DisplayName;
					Info = GetTag (furniture);
				}
					break;
				case "wallpaper":
				{
					SellaZo.Models.DB.Wallpaper wallpaper = UserDataService.GetWallpaper (SpecialDealContent.UnlockId);
					ItemThumbnail = UserDataService.GetWallpaperThumbnail (wallpaper.WallpaperId);
					Name = wallpaper.DisplayName;
					Info = GetTag (wallpaper);
				}
					break;
				case "floor_tile":
				{
					SellaZo.Models.DB.FloorTile floorTile = UserDataService.GetFloorTile (SpecialDealContent.UnlockId);
					ItemThumbnail = UserDataService.GetFloorTileThumbnail (floorTile.FloorTileId);
					Name = floorTile.DisplayName;
					Info = GetTag (floorTile);
				}
					break;
				case "pose":
				{
					SellaZo.Models.DB.Pose pose = UserDataService.GetPose (SpecialDealContent.UnlockId);
					// Pose, occasion and expression assets take their thumbnail and name from
					// their own members and have no tag line. Info is set to an empty string
					// rather than left null.
					ItemThumbnail = pose.GetThumbnail ();
					Name = pose.GetName ();
					Info = string.Empty;
				}
					break;
				case "prop":
				{
					SellaZo.Models.DB.Props props = UserDataService.GetProps (SpecialDealContent.UnlockId);
					ItemThumbnail = props.Thumbnail;
					Name = props.PropsName;
					Info = GetTag (props);
				}
					break;
				case "occasion":
				{
					SellaZo.Models.DB.Occasions occasion = UserDataService.GetOccasion (SpecialDealContent.UnlockId);
					ItemThumbnail = occasion.OccasionThumbnail;
					Name = occasion.GetName ();
					Info = string.Empty;
				}
					break;
				case "expression":
				{
					SellaZo.Models.DB.Expression expression = UserDataService.GetExpression (SpecialDealContent.UnlockId);
					ItemThumbnail = expression.GetThumbnail ();
					Name = expression.GetName ();
					Info = string.Empty;
				}
					break;
				case "item":
				{
					SellaZo.Models.DB.Item item = UserDataService.GetItem (SpecialDealContent.UnlockId);
					ItemThumbnail = UserDataService.GetItemThumbnail (item);
					// For items the name comes from the userDataService argument's DisplayName
					// with UnlockTypeEnum.Item, not from the item record as in the other cases.
					Name = userDataService.DisplayName (UnlockTypeEnum.Item, SpecialDealContent.UnlockId);
					Info = GetTag (item);
				}
					break;
			}
		}
		else if (RewardDealContent != null)
		{
			// Mirrors the special deal branch case for case, keyed by ContentTypeName and
			// ContentId instead of UnlockType and UnlockId. A new asset type needs a case in both
			// switches.
			switch (RewardDealContent.ContentTypeName)
			{
				case "furniture":
				{
					SellaZo.Models.DB.Furniture furniture = UserDataService.GetFurniture(RewardDealContent.ContentId);
					ItemThumbnail = UserDataService.GetFurnitureThumbnail(furniture.FurnitureId);
					Name = furniture.DisplayName;
					Info = GetTag (furniture);
				}
					break;
				case "wallpaper":
				{
					SellaZo.Models.DB.Wallpaper wallpaper = UserDataService.GetWallpaper(RewardDealContent.ContentId);
					ItemThumbnail = UserDataService.GetWallpaperThumbnail(wallpaper.WallpaperId);
					Name = wallpaper.DisplayName;
					Info = GetTag (wallpaper);
				}
					break;
				case "floor_tile":
				{
					SellaZo.Models.DB.FloorTile floorTile = UserDataService.GetFloorTile(RewardDealContent.ContentId);
					ItemThumbnail = UserDataService.GetFloorTileThumbnail(floorTile.FloorTileId);
					Name = floorTile.DisplayName;
					Info = GetTag (floorTile);
				}
					break;
				case "pose":
				{
					SellaZo.Models.DB.Pose pose = UserDataService.GetPose(RewardDealContent.ContentId);
					ItemThumbnail = pose.GetThumbnail();
					Name = pose.GetName();
					Info = string.Empty;
				}
					break;
				case "prop":
				{
					SellaZo.Models.DB.Props props = UserDataService.GetProps(RewardDealContent.ContentId);
					ItemThumbnail = props.Thumbnail;
					Name = props.PropsName;
					Info = GetTag (props);
				}
					break;
				case "occasion":
				{
					SellaZo.Models.DB.Occasions occasion = UserDataService.GetOccasion(RewardDealContent.ContentId);
					ItemThumbnail = occasion.OccasionThumbnail;
					Name = occasion.GetName();
					Info = string.Empty;
				}
					break;
				case "expression":
				{
					SellaZo.Models.DB.Expression expression = UserDataService.GetExpression(RewardDealContent.ContentId);
					ItemThumbnail = expression.GetThumbnail();
					Name = expression.GetName();
					Info = string.Empty;
				}
					break;
				case "item":
				{
                    SellaZo.Models.DB.Item item = UserDataService.GetItem(RewardDealContent.ContentId);
					ItemThumbnail = UserDataService.GetItemThumbnail(item);
					Name = userDataService.DisplayName(UnlockTypeEnum.Item, RewardDealContent.ContentId);
					Info = GetTag (item);
				}
				break;
			}
		}
    }

	private string _Info;
	public string Info
	{
		get { return _Info; }
		set
		{
			_Info = value;
			RaisePropertyChanged(() => Info);
		}
	}

	private string _Name;
	public string Name
	{
		get { return _Name; }
		set
		{
			_Name = value;
			RaisePropertyChanged(() => Name);
		}
	}

	private string _ItemThumbnail;
	public string ItemThumbnail
	{
		get { return _ItemThumbnail; }
		set
		{
			_ItemThumbnail = value;
			RaisePropertyChanged(() => ItemThumbnail);
		}
	}

	private string GetTag(IAssetTag assetTag)
	{
		// Joins the names for the asset's six feature tag ids and three color tag ids, feature
		// names first, with a space between. Trim drops that space when either part is empty, and
		// an asset with neither yields an empty string.
		return (UserDataService.GetFeatureTagNames (new int[]{assetTag.FeatureTagId1, assetTag.FeatureTagId2, 
			assetTag.FeatureTagId3, assetTag.FeatureTagId4, assetTag.FeatureTagId5, assetTag.FeatureTagId6})
			+ " " + UserDataService.GetColorTagNames (new int[]{assetTag.ColorTagId1, 
				assetTag.ColorTagId2, assetTag.ColorTagId3})).Trim();
	}
}
