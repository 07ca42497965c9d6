/*
 * Extends UserDataService with lookups over the game's content tables and the player's own
 * records. It covers each character's equipped pose and expression, minimum unlock levels per
 * category, furniture pricing, UI tags, thumbnails and display names, and special deals. An
 * equipped pose or expression is stored as a UserCharacterEquipped row marked with a type string,
 * and saving one first deletes that character's existing rows of the same type. Expressions,
 * special-deal content and the player's special-deal records are read once into cached collections
 * on first use and are not reloaded later. Thumbnail and tag lookups give null or 0 when the
 * asset's download check fails, so callers must cope with a missing image.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.ComponentModel;

using EvdaFen.Data;
using SQLite;
using SellaZo.Models.DB;

public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
{
	#region You Customization

	#region Pose

	public IEnumerable<UserCharacterEquipped> GetUserCharacterEquipped(
		UserCharacter userCharacter, UnlockTypeEnum type)
	{
		// Only Pose and Expression get their own type strings. Every other enum value,
		// NotSpecified included, falls through to "item".
		string type_str = string.Empty;
		switch (type)
		{
		case UnlockTypeEnum.Pose:
			type_str = "pose";
			break;
		case UnlockTypeEnum.Expression:
			type_str = "expression";
			break;
		default:
			type_str = "item";
			break;
		}
		// The filter is lazy, so the rows are read only when the caller enumerates the result.
		return UserCharacterEquippedTable().Where(
			x => x.EquipType == type_str && 
			x.UserCharacterId == userCharacter.UserCharacterId);
	}

	public void SaveUserCharacterPose(UserCharacter userCharacter, Pose pose)
	{
		// The old rows are deleted before the new one is created, so a successful save leaves
		// exactly one pose row for this character.
		RemoveCharacterPose(userCharacter);
		
		var equippedPose = new UserCharacterEquipped();
		equippedPose.UserCharacterId = userCharacter.UserCharacterId;
		equippedPose.EquipType = "pose";
		equippedPose.EquipId = pose.PoseId;
		
		equippedPose.Create();
	}

	public void RemoveCharacterPose(UserCharacter userCharacter)
	{
		// ToList takes a snapshot first, so the rows are deleted from a fixed list rather than
		// from a query still being enumerated.
		var currentPoses = GetUserCharacterEquipped(userCharacter, UnlockTypeEnum.Pose).ToList();
		
		foreach (var equippedPose in currentPoses)
		{
			equippedPose.Remove();
		}
	}

	/// <summary>
	/// Returns null for a null character and for a character with no pose row. If several rows
	/// exist, only the first is used.
	/// </summary>
	public Pose GetUserCharacterEquippedPose(UserCharacter userCharacter)
	{
		if(userCharacter == null)
		{
			return null;
		}
		
		var equippedPose = GetUserCharacterEquipped(userCharacter, UnlockTypeEnum.Pose).FirstOrDefault();
		if(equippedPose != null)
		{
			Pose EquipPose = GetPose(equippedPose.EquipId);
			return EquipPose;
		}
		return null;
	}

	#endregion

	#region Expression

	/// <summary>
	/// Built once from the whole Expression table and then reused, so rows added later are not
	/// seen. ToDictionary throws if two rows share an ExpressionId.
	/// </summary>
	public Dictionary<int, Expression> ExpressionDict
	{
		get
		{
			if (_expressionDict == null)
			{
				_expressionDict = GetExpressionTable().ToDictionary(o => o.ExpressionId);
			}
			return _expressionDict;
		}
	}

	public ITableQuery<Expression> GetExpressionTable()
	{
		return Connection.Table<Expression>();
	}

	public SellaZo.Models.DB.Expression GetExpression(int expressionId)
	{
		// An unknown id returns null instead of throwing as the indexer would.
		return ExpressionDict.ContainsKey(expressionId)? ExpressionDict[expressionId] : null;
	}

	public void SaveUserCharacterExpression(
		UserCharacter userCharacter, SellaZo.Models.DB.Expression expression)
	{
		// As with poses, removing first keeps a single expression row per character.
		RemoveCharacterExpression(userCharacter);
		
		var equippedExpression = new UserCharacterEquipped();
		equippedExpression.UserCharacterId = userCharacter.UserCharacterId;
		equippedExpression.EquipType = "expression";
		equippedExpression.EquipId = expression.ExpressionId;
		
		equippedExpression.Create();
	}

	public void RemoveCharacterExpression(UserCharacter userCharacter)
	{
		var currentExpressions = 
			GetUserCharacterEquipped(userCharacter, UnlockTypeEnum.Expression).ToList();
		
		foreach (var equippedExpression in currentExpressions)
		{
			equippedExpression.Remove();
		}
	}

	public SellaZo.Models.DB.Expression GetUserCharacterEquippedExpression(UserCharacter userCharacter)
	{
		if(userCharacter == null)
		{
			return null;
		}
		
		var equippedExpression = GetUserCharacterEquipped(userCharacter, UnlockTypeEnum.Expression).FirstOrDefault();
		if(equippedExpression != null)
		{
			SellaZo.Models.DB.Expression EquipExpression = GetExpression(equippedExpression.EquipId);
			return EquipExpression;
		}
		return null;
	}

	#endregion

	#endregion

	#region Map functions

	/// <summary>
	/// Counts matching entries in UserFurnitureList, so the result is 0 when none are placed.
	/// </summary>
	public int GetFurnitureCountOnMap(int furnitureId)
	{
		return UserFurnitureList.Where(x => x.FurnitureId == furnitureId).Count();
	}

	#endregion

	/// <summary>
	/// Always returns true, whatever categoryId is passed.
	/// </summary>
	public bool CanDressup(int categoryId)
	{
		return true;
	}

	#region Item Hiding Logic

	/// <summary>
	/// Both hide levels are the user's level plus the same HideAssetLevel offset. For example,
	/// level 10 with an offset of 2 gives 12.
	/// </summary>
	public int GetFashionHideLevel()
	{
		return UserData.UserLevel + HideAssetLevel;
	}

	public int GetFurnitureHideLevel()
	{
		return UserData.UserLevel + HideAssetLevel;
	}

	public int GetTryingFurnitureTypeId(Product product)
	{
		ProductBehaviour pb = GetProductBehaviour(product);
		return pb.TryFurnitureTypeId;
	}

	#endregion

	#region Item Lock Logic

	/// <summary>
	/// Starts with one entry per furniture type holding its MinUnlockLevel. The indexer assignments
	/// then add or overwrite the keys CurrentMaxVIPLevelCap and 9 with the lowest wallpaper and
	/// floor-tile unlock levels for the current boutique.
	/// </summary>
	public Dictionary<int, int> GetFurnitureTypeMinLevelRequirementDict()
	{
		Dictionary<int, int> ret = FurnitureTypeList.ToDictionary(
			x => x.FurnitureTypeId, x => x.MinUnlockLevel);
		ret[CurrentMaxVIPLevelCap] = _getWallpaperMinLevelRequirement(
			GetWallpaperTableByBoutiqueId(GameController.Instance.CurrentBoutiqueId));
		ret[9] = _getFloorTileMinLevelRequirement(
			GetFloorTileListByBoutiqueId(GameController.Instance.CurrentBoutiqueId));
		
		return ret;
	}

	private int _getFurnitureMinLevelRequirement(IEnumerable<Furniture> furnitures)
	{
		// An empty set returns CurrentMaxLevelCap rather than throwing, as Min does on an empty
		// sequence. The wallpaper and floor-tile helpers below follow the same rule.
		return furnitures.Count() != 0 ? furnitures.Min(x => x.UnlockLevel) : CurrentMaxLevelCap;
	}

	private int _getWallpaperMinLevelRequirement(IEnumerable<Wallpaper> wallpapers)
	{
		return wallpapers.Count() != 0 ? wallpapers.Min(x => x.UnlockLevel) : CurrentMaxLevelCap;
	}

	private int _getFloorTileMinLevelRequirement(IEnumerable<FloorTile> floortiles)
	{
		return floortiles.Count() != 0 ? floortiles.Min(x => x.UnlockLevel) : CurrentMaxLevelCap;
	}

	/// <summary>
	/// Products are grouped by their item's category, and products whose item is not found share
	/// key -1. Look-category minimums then overwrite any product minimum for the same category.
	/// Finally key 19 is set to the lowest pose unlock level, or to CurrentMaxLevelCap when there
	/// are no poses.
	/// </summary>
	public Dictionary<int, int> GetProductCategoryMinLevelRequirementDict()
	{
		Dictionary<int, int> ret = ProductList.Values.GroupBy(
			o => _getCategoryId(GetItem(o.ItemId))).ToDictionary(g => g.Key, 
			g => _getProductCategoryMinLevel(g));
		
		var look = GetLookCategoryMinLevelRequirementDict();
		foreach (int categoryId in look.Keys)
		{
			ret[categoryId] = look[categoryId];
		}
		
		ret[19] = (PoseDict.Values.Count > 0)? PoseDict.Values.Min(x => x.UnlockLevel) : CurrentMaxLevelCap;
		
		return ret;
	}

	public Dictionary<int, int> GetLookCategoryMinLevelRequirementDict()
	{
		Dictionary<int, int> ret = YouCustomizationDict.Values.GroupBy(
			o => _getCategoryId(GetItem(o.ItemId))).ToDictionary(
			g => g.Key, g => _getYouCustomizationCategoryMinLevel(g));
		return ret;
	}
	
	/// <summary>
	/// Returns -1 when there is no item, so such entries still land in a group instead of failing.
	/// </summary>
	private int _getCategoryId(Item item)
	{
		return (item != null)? item.CategoryId : -1;
	}

	private int _getProductCategoryMinLevel(IEnumerable<Product> products)
	{
		// Groups from GroupBy always hold at least one element, so for those callers the
		// CurrentMaxLevelCap fallback is never reached.
		return products.Count() != 0 ? products.Min(x => x.UnlockLevel) : CurrentMaxLevelCap;
	}

	private int _getYouCustomizationCategoryMinLevel(IEnumerable<YouCustomization> lookItems)
	{
		return lookItems.Count() != 0 ? lookItems.Min(x => x.UnlockLevel) : CurrentMaxLevelCap;
	}

	#endregion

	#region Asset Pricing

	public int GetFurnitureMaxQty(int furnitureId)
	{
		Furniture f = GetFurniture(furnitureId);
		// A MaxQty of 0 counts as unset and becomes 5.
		return f.MaxQty != 0? f.MaxQty : 5;
	}

	/// <summary>
	/// Returns the price of the next unit. isGemItem tells the caller which currency applies.
	/// </summary>
	public int GetFurniturePrice(int furnitureId, out bool isGemItem)
	{
		Furniture f = GetFurniture(furnitureId);
		int purchasedCount = GetUserFurnitureInventory(f.FurnitureId).Quantity;
		int maxQty = GetFurnitureMaxQty(f.FurnitureId);
		
		isGemItem = f.GemCost > 0;
		
		// Once the owned count reaches the cap, the price switches to a flat gem unlock cost (12
		// if unset) with no escalation, and isGemItem is forced to true.
		if (purchasedCount >= maxQty)
		{
			isGemItem = true;
			return f.MaxQtyGemUnlockCost != 0 ? f.MaxQtyGemUnlockCost : 12;
		}
		
		float baseCost = !isGemItem ? f.CoinCost : f.GemCost;
		float escalateFactor = f.PriceEscalateFactor != 0 ? f.PriceEscalateFactor : 1.0f;
		// The exponent is purchasedCount + 1, so even the first unit is escalated once. For
		// example, a base of 100 with a factor of 1.5 and 2 already owned gives 100 × 1.5³ =
		// 337.5. An unset factor of 0 becomes 1, which keeps the price flat.
		float cost = baseCost * Mathf.Pow(escalateFactor, purchasedCount + 1);

		// Type 9 and type CurrentMaxVIPLevelCap, the same keys the level dictionary uses for floor
		// tiles and wallpaper, go through getTileWallPrice. All other furniture goes through
		// getVipFurniturePrice. Both receive the truncated cost, so 337.5 is passed as 337.
		if (f.FurnitureTypeId == 9 || f.FurnitureTypeId == CurrentMaxVIPLevelCap)
		{
			cost = getTileWallPrice(CurrentVIPLevelConfig.VipLevel, (int)cost);
		}
		else
		{
			cost = getVipFurniturePrice(CurrentVIPLevelConfig.VipLevel, (int)cost);
		}
		

		return (int)cost;
	}

	#endregion

	public float LevelCleanupChance()
	{
		float ret = (float)UserData.UserLevel;
		// Falls linearly by 0.3 for every 60 levels. Level 30 gives 1 − 0.3 × 0.5 = 0.85, and
		// level 60 gives 0.7. The clamp holds the result at 0 from level 200 upward.
		return Mathf.Clamp(1f - .3f * (ret / 60f), 0, 1);
	}

    public int LevelDirtyMax()
    {
		// Levels 3 and below are fixed at 1. Above that the value rises by 8 per 60 levels and is
		// rounded up: level 4 gives ceil(1.53) = 2, and level 30 gives 5.
		if (UserData.UserLevel <= 3) {
			return 1;
		}
        float ret = (float)UserData.UserLevel;
        ret = 1 + (ret / 60f * 8f);
        return Mathf.CeilToInt(ret);
    }

	public bool CanPlayDialog(int slideShowId)
    {
        // Any positive id may play. Zero and negative ids are refused.
        return slideShowId > 0;
    }

	#region Item Tag

	/// <summary>
	/// Returns 0 for a null object, for an object whose level bundle fails the download check, and
	/// for an object whose item is not found. Passing checkDownloaded as false skips the bundle
	/// check.
	/// </summary>
	public int GetItemUiDisplayTag(IDressupObject p, bool checkDownloaded = true)
	{
		if (p != null)
		{
			if (checkDownloaded)
			{
				if (!GameController.Instance.OmgBundleUpdateService.IsLevelBundleDownloaded(p.GetUnlockLevel()))
				{
					return 0;
				}
			}
			Item it = GetItem(p.GetItemId());
			if(it != null)
			{
				return GetItemUiDisplayTag(it);
			}
		}
		return 0;
	}

	public int GetItemUiDisplayTag(Item it)
	{
		// Only a positive FeatureTagId6 is passed through. Zero and negative values both give 0.
		if (it.FeatureTagId6 > 0) 
		{
			return it.FeatureTagId6;
		}
		return 0;
	}

	public int GetProductUiDisplayTag(int productId)
	{
		return GetItemUiDisplayTag(GetProduct(productId));
	}

	public int GetYouCustomizationUiDisplayTag(int youCustId)
	{
		return GetItemUiDisplayTag(GetYouCustomization(youCustId));
	}

	#endregion

	/// <summary>
	/// For items, a YouCustomization match is tried first and a Product only when there is none.
	/// When the type is not handled or no object matches, the result stays string.Empty, while the
	/// helper methods return null when an asset is missing or not downloaded, so callers can
	/// receive either value.
	/// </summary>
	public string GetThumbnail(UnlockTypeEnum type, int unlockId)
	{
		string ret = string.Empty;
		switch (type)
		{
		case UnlockTypeEnum.NotSpecified:
			break;
		case UnlockTypeEnum.Item:
			Item it = GetItem(unlockId);
			YouCustomization youCust = GetYouCustomizationByItemId(it.ItemId);
			if (youCust != null)
			{
				ret = GetDressupObjectThumbnail(youCust);
			} 
			else
			{
				Product product = GetProductByItemId(it.ItemId);
				if (product != null)
				{
					ret = GetDressupObjectThumbnail(product);
				}
			}
			break;
		case UnlockTypeEnum.Furniture:
			ret = GetFurnitureThumbnail(unlockId);
			break;
		case UnlockTypeEnum.Wallpaper:
			ret = GetWallpaperThumbnail(unlockId);
			break;
		case UnlockTypeEnum.FloorTile:
			ret = GetFloorTileThumbnail(unlockId);
			break;
		case UnlockTypeEnum.Pose:
			ret = GetDressupObjectThumbnail(GetPose(unlockId));
			break;
		case UnlockTypeEnum.Expression:
			ret = GetDressupObjectThumbnail(GetExpression(unlockId));
			break;
		}
		
		return ret;
	}
	
	/// <summary>
	/// Follows the same type dispatch and item priority as GetThumbnail. Any lookup that finds
	/// nothing leaves the result as string.Empty.
	/// </summary>
	public string DisplayName(UnlockTypeEnum type, int unlockId)
	{
		string ret = string.Empty;
		switch (type)
		{
		case UnlockTypeEnum.NotSpecified:
			break;
		case UnlockTypeEnum.Item:
			Item it = GetItem(unlockId);
			YouCustomization youCust = GetYouCustomizationByItemId(it.ItemId);
			if (youCust != null)
			{
				ret = youCust.Name;
			} 
			else
			{
				Product product = GetProductByItemId(it.ItemId);
				if (product != null)
				{
					ret = product.Name;
				}
			}
			break;
		case UnlockTypeEnum.Furniture:
			Furniture furn = GetFurniture(unlockId);
			if(furn != null)
			{
				ret = furn.DisplayName;
			}
			break;
		case UnlockTypeEnum.Wallpaper:
			Wallpaper wall = GetWallpaper(unlockId);
			if(wall != null)
			{
				ret = wall.DisplayName;
			}
			break;
		case UnlockTypeEnum.FloorTile:
			FloorTile floor = GetFloorTile(unlockId);
			if(floor != null)
			{
				ret = floor.DisplayName;
			}
			break;
		case UnlockTypeEnum.Pose:
			Pose pose = GetPose(unlockId);
			if(pose != null)
			{
				ret = pose.Name;
			}
			break;
		case UnlockTypeEnum.Expression:
			Expression expr = GetExpression(unlockId);
			if(expr != null)
			{
				ret = expr.Name;
			}
			break;
		}

		return ret;
	}

	#region Asset Thumbnails

	/// <summary>
	/// This uses IsItemDownloaded on the unlock level, while GetItemUiDisplayTag checks
	/// IsLevelBundleDownloaded. Returns null for a null object or a failed check.
	/// </summary>
	public string GetDressupObjectThumbnail(IDressupObject p, bool checkDownloaded = true)
	{
		if (p != null)
		{
			if (checkDownloaded)
			{
				if (!GameController.Instance.OmgBundleUpdateService.IsItemDownloaded(p.GetUnlockLevel()))
				{
					return null;
				}
			}
			
			return p.GetThumbnail();
		}

		return null;
	}

	public string GetItemThumbnail(Item it)
	{
		// Reads the field directly, with no download check.
		return it.Thumbnail;
	}

	public string GetProductThumbnail(int productId)
	{
		return GetDressupObjectThumbnail(GetProduct(productId));
	}

	public string GetYouCustomizationThumbnail(int youCustId)
	{
		return GetDressupObjectThumbnail(GetYouCustomization(youCustId));
	}

	/// <summary>
	/// Furniture, wallpaper, floor tiles and characters all return null when the record is missing
	/// or its unlock level's bundle is not downloaded.
	/// </summary>
	public string GetFurnitureThumbnail(int furnitureId)
	{
		Furniture f = GetFurniture(furnitureId);
		if (f != null)
		{
			if (!GameController.Instance.OmgBundleUpdateService.IsLevelBundleDownloaded(f.UnlockLevel))
			{
				return null;
			}

			return f.GetThumbnail();
		}
		return null;
	}

	public string GetWallpaperThumbnail(int wallpaperId)
	{
		Wallpaper f = GetWallpaper(wallpaperId);
		if (f != null)
		{
			if (!GameController.Instance.OmgBundleUpdateService.IsLevelBundleDownloaded(f.UnlockLevel))
			{
				return null;
			}

			return f.WallpaperThumbnail;
		}
		return null;
	}

	public string GetFloorTileThumbnail(int floorTileId)
	{
		FloorTile f = GetFloorTile(floorTileId);
		if (f != null)
		{
			if (!GameController.Instance.OmgBundleUpdateService.IsLevelBundleDownloaded(f.UnlockLevel))
			{
				return null;
			}
			
			return f.FloorTileThumbnail;
		}
		return null;
	}

	public string GetCharacterThumbnail(int characterId)
	{
		Character c = GetCharacter(characterId);
		if (c != null)
		{
			if (!GameController.Instance.OmgBundleUpdateService.IsLevelBundleDownloaded(c.UnlockLevel))
			{
				return null;
			}
			
			return c.CharacterThumbnail;
		}
		return null;
	}

	public string GetOccasionThumbnail(int occasionId)
	{
		Occasions c = GetOccasion(occasionId);
		// Occasions have no download check. Only a missing record gives null.
		if (c != null)
		{
			return c.OccasionThumbnail;
		}
		return null;
	}

	#endregion

	#region Special Deal

	/// <summary>
	/// Loads the whole SpecialDealContent table on first access and keeps it, so rows added later
	/// are not seen.
	/// </summary>
	public List<SpecialDealContent> SpecialDealContentList
	{
		get
		{
			if (_SpecialDealContentList != null)
			{
				return _SpecialDealContentList;
			}
			
			return _SpecialDealContentList = 
				Connection.Table<SpecialDealContent>().ToList();
		}
	}

	/// <summary>
	/// Returns null when no deal has this sku. Otherwise it returns a list, possibly empty, of
	/// cached SPECIAL_DEAL-type content pointing at that deal's id.
	/// </summary>
	public IList<SpecialDealContent> GetSpecialDealContentBySku(string sku)
	{
		var deal = Connection.Table<SpecialDeal>().Where(x => x.Sku == sku).FirstOrDefault();
		if (deal == null)
			return null;
		
		
		var contentList = SpecialDealContentList.Where(delegate(SpecialDealContent x) { 
			return x.DealContentType == SpecialDealContent.ContentType.SPECIAL_DEAL && x.ContentDealId == deal.SpecialDealId; }).ToList();
		
		return contentList;
	}
	
	/// <summary>
	/// Same as the sku lookup, but it finds the deal by id and returns null when that id does not
	/// exist.
	/// </summary>
	public IList<SpecialDealContent> GetSpecialDealContent(int specialDeadId)
	{
		var deal = Connection.Table<SpecialDeal>().Where(x => x.SpecialDealId == specialDeadId).FirstOrDefault();
		if (deal == null)
			return null;
		
		
		var contentList = SpecialDealContentList.Where(x => x.DealContentType == SpecialDealContent.ContentType.SPECIAL_DEAL && 
		                                               x.ContentDealId == deal.SpecialDealId).ToList();
		
		return contentList;
	}

	public IList<SpecialDeal> GetSpecialDeals()
	{
		return Connection.Table<SpecialDeal>().ToList();
	}

	public List<SpecialDeal> GetUserBoughtSpecialDeals()
	{
		// Returns a new empty list before the first purchase is recorded, and a new list copied
		// from the values after that.
		if (_userBoughtSpecialDealDict == null)
		{
			return new List<SpecialDeal>();
		}
		return _userBoughtSpecialDealDict.Values.ToList();
	}

	public void AddUserBoughtSpecialDeal(int dealId)
	{
		// The first call creates the dictionary and adds the deal. The ContainsKey check below
		// then skips it, so nothing is added twice. Ids whose deal is not found are never stored.
		if (_userBoughtSpecialDealDict == null)
		{
			_userBoughtSpecialDealDict = new Dictionary<int, SpecialDeal>();
			var specialDeal = GetSpecialDeal(dealId);
			if (specialDeal != null)
				_userBoughtSpecialDealDict.Add(dealId, specialDeal);
		}
		
		if (!_userBoughtSpecialDealDict.ContainsKey(dealId))
		{
			var specialDeal = GetSpecialDeal(dealId);
			if (specialDeal != null)
				_userBoughtSpecialDealDict.Add(dealId, specialDeal);
		}
	}

	/// <summary>
	/// Always returns a record for the id. If no stored row exists, one is created with zero counts
	/// and DateTime.MinValue dates, saved, and cached.
	/// </summary>
	public UserSpecialDeal GetUserSpecialDeal(int dealId)
	{
		if (_userSpecialDealDict == null)
		{
			// Loaded once, keyed by SpecialDealId. ToDictionary throws if two rows share an id.
			_userSpecialDealDict = 
				Connection.Table<UserSpecialDeal>().ToDictionary(x => x.SpecialDealId);
		}
		if (!_userSpecialDealDict.ContainsKey(dealId))
		{
			var newSpecialDeal = new UserSpecialDeal
			{
				SpecialDealId = dealId,
				BoughtQty = 0,
				TotalSeen = 0,
				LastSeenDate = DateTime.MinValue,
				StopDateTime = DateTime.MinValue
			};
			newSpecialDeal.Create();
				
			_userSpecialDealDict.Add(dealId, newSpecialDeal);
		}
		
		return _userSpecialDealDict[dealId];
	}

	/// <summary>
	/// Shares the cache with GetUserSpecialDeal, so after that method has been called for an id,
	/// this returns true for it even if no row existed before.
	/// </summary>
	public bool IsUserSpecialDeal(int dealId)
	{
		if (_userSpecialDealDict == null)
		{
			_userSpecialDealDict = 
				Connection.Table<UserSpecialDeal>().ToDictionary(x => x.SpecialDealId);
		}
		if (_userSpecialDealDict.ContainsKey(dealId))
		{
			return true;
		}

		return false;
	}

	public void UnlockSpecialDealContents(int dealId)
	{
		// A missing deal is logged and the method returns without unlocking anything. A found deal
		// is passed to the overload that takes a SpecialDeal.
		SpecialDeal deal = Connection.Table<SpecialDeal>().Where(x => x.SpecialDealId == dealId).FirstOrDefault();
		if (deal == null)
		{
			Debug.LogError("Special Deal not found for Id: " + dealId);
			return;
		}
		UnlockSpecialDealContents(deal);
	}

	#endregion
}
