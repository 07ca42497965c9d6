/*
 * Builds the list of requirement preview elements for the contest that the requirement service
 * marks as active, choosing an icon name or image path and an icon kind for each requirement. Init
 * stores the position type and then fills the list through _setActiveContest. For each
 * requirement, the first label from a fixed priority list that appears among its conditions
 * decides the icon. A boutique check then applies: a requirement tied to a different boutique
 * shows that boutique's icon instead, while an unresolved local requirement falls back to a
 * generic icon. RefreshStatusMessage later asks every element to update itself.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using SellaZo.Models.DB;
using System.Collections.ObjectModel;
using System.Linq;

public class ContestRequirementPreviewPanelViewModel : BaseViewModel
{
	/// <summary>
	/// Navigation parameter handed to Init; its Type is copied into PositionType.
	/// </summary>
	public class Parameters
	{
		public ContestIndicatorPosition Type{get;set;}
	}
	
	MvxSubscriptionToken _updateStatusToken;
	Contest _contest = null;
	public ContestRequirementPreviewPanelViewModel(UserDataService userDataService)
	{
		UserDataService = userDataService;
	}
	
	/// <summary>
	/// Order matters: the first label present in a requirement's conditions wins, so a requirement
	/// with both Brand and Color conditions shows the brand icon. This list serves every
	/// requirement type except "BoutiqueFurniture".
	/// </summary>
	string[] DressupRequirementGoPriority = new string[]{ "SpecificItem", "AwardItem", "Brand", "Collection", "Deal", "Type", "Color" ,"feature"};
	/// <summary>
	/// Used only for "BoutiqueFurniture" requirements, where furniture, wallpaper and floor tile
	/// conditions outrank the shared labels.
	/// </summary>
	string[] BoutiqueRequirementGoPriority = new string[]{ "Furniture", "Wallpaper", "FloorTile", "Brand", "Collection", "Deal", "Type", "Color" ,"feature"};
	string[] BoutiqueStockRequirementGoPriority = new string[]{ "SpecificItem", "Brand", "Collection", "Deal", "Type", "Color" ,"feature"};
	
	public ContestIndicatorPosition PositionType{get;set;}
	
	/// <summary>
	/// Stays null until Init runs, and each call to _setActiveContest replaces it with a fresh
	/// collection.
	/// </summary>
	public ObservableCollection<ContestRequirementPreviewElementViewModel> Collection{get;private set;}
	
	bool _createdCountDown  = false;
	/// <summary>
	/// Must run before RefreshStatusMessage, which iterates Collection.
	/// </summary>
	public void Init(Parameters param)
	{
		PositionType = param.Type;
		_setActiveContest();
	}
	
	float _stopGameTime = 0.0f;
	void _setActiveContest()
	{
		// An ActiveContestID of 0 means none is set, so the panel is left empty.
		if(GameController.Instance.ContestRequirementService.ActiveContestID == 0)
		{
			Collection = new ObservableCollection<ContestRequirementPreviewElementViewModel>();
			return;
		}
		
		int contestId = GameController.Instance.ContestRequirementService.ActiveContestID;

		_contest  = UserDataService.GetContest(contestId);
		
		if(_contest != null)
			UnityEngine.Debug.Log("_contest != null");
		
		Collection = new ObservableCollection<ContestRequirementPreviewElementViewModel>();
		var requirements = GameController.Instance.ContestRequirementService.CurrentContestRequirements;
		foreach(var req in requirements )
		{
			// Both start empty: iconTypeInt becomes 1 alongside the fixed icon names set below
			// ("show", the color tags, the fallbacks and boutique icons), while data-provided
			// image paths leave it at 0.
			int iconTypeInt = 0;
			string path = null;
			
			ColorTag colorTag = null;
			bool isBrand = false;
			
			ContestRequirementContent c = null;
			
			if(req.RequirementType!="BoutiqueFurniture")
			{
				string key = null;
				foreach(var label in DressupRequirementGoPriority)
				{
					key = label;
					// Only the first condition carrying the label is used; any duplicates are
					// ignored.
					c = req.Conditions.Where(x=>x.Label == label).FirstOrDefault();
					if(c!=null){
						// IntValue is used unless it is zero or negative, in which case IntValueOr
						// is used; for example IntValue 0 with IntValueOr 42 looks up ID 42.
						int valueInt = c.IntValue <= 0 ? c.IntValueOr : c.IntValue;
						switch (label) {
							case "SpecificItem":
								var item = UserDataService.GetItem(valueInt);
								// A failed lookup leaves path null, yet the loop still stops after
								// this label, so lower-priority labels are not tried and only the
								// fallback further down can supply an icon.
								if(item != null){
									path = item.Thumbnail;
								}
								break;
							case "AwardItem":
								iconTypeInt = 1;
								path = "show";
								break;
							case "Brand":
								var brand = UserDataService.GetBrand(valueInt);
								if(brand != null){
									iconTypeInt = 0;
									path = brand.BrandImagePath;
									isBrand = true;
								}
								break;
							case "Collection":
								var mysterySet = GameController.Instance.MysteryService.GetMysterySetById(valueInt);
								if(mysterySet != null){
									iconTypeInt = 0;
									path = mysterySet.FullIconPath;
								}
								break;
							case "Deal":
								var dealType = UserDataService.GetSpecialDeal(valueInt);
								if(dealType != null){
									iconTypeInt = 0;
									path = dealType.GetDealImage();
								}
								break;
							case "Type":
								var category = UserDataService.GetCategory(valueInt);
								if(category != null){
									iconTypeInt = 0;
									path = category.CategoryImagePath;
								}
								break;
							case "Color":
								var colorOld = UserDataService.GetColorTag(valueInt);
								if(colorOld!=null)
								{
									// Two color IDs have their own icon names; the first does not
									// pass the ColorTag on, whereas the second and every other
									// color do, the others using "color_tag".
									if(valueInt == 13){
										path ="multi_color";
										iconTypeInt =1;
									}else if(valueInt == 8){
										path ="color_white_tag";
										iconTypeInt = 1;
										colorTag = colorOld;
									}else{
										path ="color_tag";
										iconTypeInt = 1;
										colorTag = colorOld;
									}
								}
								break;
							case "feature":
								var featureTag = UserDataService.GetFeatureTag(valueInt);
								if(featureTag != null){
									path = featureTag.FeatureTagThumbnail;
								}
								break;
						}
						// Leaves the priority loop once a present label has been handled, whether
						// or not its lookup found anything.
						break;
					}
				}
			}
			else
			{
				string key = null;
				foreach(var label in BoutiqueRequirementGoPriority)
				{
					key = label;
					c = req.Conditions.Where(x=>x.Label == label).FirstOrDefault();
					if(c!=null){
						int valueInt = c.IntValue <= 0 ? c.IntValueOr : c.IntValue;
						switch (label) {
							case "Furniture":
								var furniture = UserDataService.GetFurniture(valueInt);
								if(furniture != null){
									path = furniture.GetThumbnail();
								}
								break;
							case "Wallpaper":
								var wallpaper = UserDataService.GetWallpaper(valueInt);
								if(wallpaper != null){
									path = wallpaper.WallpaperThumbnail;
								}
								break;
							case "FloorTile":
								var floorTile = UserDataService.GetFloorTile(valueInt);
								if(floorTile != null){
									path = floorTile.FloorTileThumbnail;
								}
								break;
							case "Brand":
								// In the boutique branch, Brand resolves a manufacturer and Type
								// resolves a furniture type rather than a brand and a category.
								var brand = UserDataService.GetManufacturer(valueInt);
								if(brand != null){
									path = brand.ManufacturerImagePath;
									iconTypeInt = 0;
									isBrand = true;
								}
								break;
							case "Collection":
								var mysterySet = GameController.Instance.MysteryService.GetMysterySetById(valueInt);
								if(mysterySet != null){
									iconTypeInt = 0;
									path = mysterySet.FullIconPath;
								}
								break;
							case "Deal":
								var dealType = UserDataService.GetSpecialDeal(valueInt);
								if(dealType != null){
									iconTypeInt = 0;
									path = dealType.GetDealImage();
								}
								break;
							case "Type":
								var category = UserDataService.GetFurnitureType(valueInt);
								if(category != null){
									path = category.FurnitureImagePath;
									iconTypeInt = 0;
								}
								break;
							case "Color":
								var colorOld = UserDataService.GetColorTag(valueInt);
								if(colorOld!=null)
								{
									if(valueInt == 13){
										path ="multi_color";
										iconTypeInt =1;
									}else if(valueInt == 8){
										path ="color_white_tag";
										iconTypeInt = 1;
										colorTag = colorOld;
									}else{
										path ="color_tag";
										iconTypeInt = 1;
										colorTag = colorOld;
									}
								}
								break;
							case "feature":
								var featureTag = UserDataService.GetFeatureTag(valueInt);
								if(featureTag != null){
									path = featureTag.FeatureTagThumbnail;
								}
								break;
						}
						
						break;
					}
				}
			}	
			// The requirement counts as local when either boutique ID matches the current
			// boutique, or when both IDs are 0 and no boutique is named.
			if((req.BoutiqueId > 0 && GameController.Instance.CurrentBoutiqueId == req.BoutiqueId) ||
			   (req.BoutiqueIdOr > 0 && GameController.Instance.CurrentBoutiqueId == req.BoutiqueIdOr) ||
			   (req.BoutiqueId==0 && req.BoutiqueIdOr == 0))
			{
				// Fallback icon only when no condition produced an icon, neither meta category is
				// set and Quantity is not -1: "category_shoes" for "BoutiqueStockItem"
				// requirements, "question_mark" for the rest.
				if(path==null && iconTypeInt==0 && req.MetaCategoryId == 0 && req.MetaCategoryIdOr == 0 && req.Quantity!=-1)
				{
					if(req.RequirementType == "BoutiqueStockItem")
					{
						path = "category_shoes";
					}
					else
					{
						path = "question_mark";
					}
					iconTypeInt = 1;
				}
			}
			else
			{
				// The requirement belongs to another boutique, so that boutique's icon replaces
				// any condition icon, with BoutiqueId taking precedence over BoutiqueIdOr; for
				// example, BoutiqueId 3 while the current boutique is 5 gives "boutique_icon_3".
				if(req.BoutiqueId > 0){
					path = string.Format("boutique_icon_{0}",req.BoutiqueId);
					iconTypeInt = 1;
				}else if(req.BoutiqueIdOr > 0)
				{
					path = string.Format("boutique_icon_{0}",req.BoutiqueIdOr);
					iconTypeInt = 1;
				}
			}
			Collection.Add(new ContestRequirementPreviewElementViewModel(req,true,path,iconTypeInt,colorTag,isBrand));
			UnityEngine.Debug.Log("isBrand: "+ isBrand);
		}
	}
	
	/// <summary>
	/// Relies on Collection having been built by Init.
	/// </summary>
	public void RefreshStatusMessage()
	{
		foreach(ContestRequirementPreviewElementViewModel r in Collection)
		{
			r.Update();
		}
	}
	
	public Contest Contest{
		get{
			return _contest;
		}
	}
	/// <summary>
	/// Base disposal runs only when the requester supplied a callback, and this panel does not
	/// invoke that callback.
	/// </summary>
	protected override void Dispose(bool disposing) 
	{
		if(RequestedBy != null && RequestedBy.CallBack!=null)
			 base.Dispose(disposing);
	}
	
}
