/*
 * Filters and sorts the dressup objects shown in the view. Filter starts from a copy of
 * defaultDressupObjects and drops objects according to the ownership, use and quest flags of the
 * FilterParm. It then collects each remaining object that fails a category, brand, color, feature,
 * tattoo, category-permission or name/number test into a removal list, and removes them all at the
 * end. The survivors are ordered by SortAssetList, which stores the result in _dressupObjects
 * before SetAssetList, ReInitAllItems and _refreshMiscUI run. The sort command re-sorts
 * _dressupObjects instead of refiltering, so the current filter result is kept.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SellaZo.Models.DB;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;

public partial class DressupViewModel : BaseViewModel, IDressupViewModel
{
    /// <summary>
    /// Filter results are built by narrowing the list in stages. The show flags shrink the list
    /// directly, and the tag and name tests only add entries to dressupObjNotInFilterList, which is
    /// applied once just before sorting.
    /// </summary>
    public void Filter(FilterParm DressupFiliterParm)
    {
        // Nothing is filtered or refreshed until these four filter sources exist, so the displayed
        // list stays as it was.
        if (this.FilterColorDict == null || this.FilterFeatureDict == null || this.FilterBrandList == null || this.FilterCategoryList == null)
        {
            return;
        }

        // Intersect on dictionary entries compares whole key/value pairs, so a selected color
        // counts only if both its id and its text match an entry in FilterColorDict.
        Dictionary<int, string> intersectColorDict = 
            (from x in DressupFiliterParm.colorIdDict.Intersect(this.FilterColorDict)
             select new { x.Key, x.Value }).ToDictionary(s => s.Key, s => s.Value);

        Dictionary<int, string> intersectFeatureDict = 
            (from x in DressupFiliterParm.featureIdDict.Intersect(this.FilterFeatureDict)
             select new { x.Key, x.Value }).ToDictionary(s => s.Key, s => s.Value);

        // Only tattoo labels that are both selected and offered survive; an empty result later
        // disables the tattoo test entirely.
        List<string> intersectTattooList = DressupFiliterParm.tattooList.Intersect(this.FilterTattooList).ToList();

        List<int> intersectBrandList = DressupFiliterParm.brandIdList.Intersect(this.FilterBrandList).ToList();
        // A dictionary is used for fast ContainsKey lookups per object. Intersect yields distinct
        // values, so Add never meets a duplicate key.
        Dictionary<int, bool> brandssToFilter = new Dictionary<int, bool>();
        foreach (int v in intersectBrandList)
        {
            brandssToFilter.Add(v, true);
        }

        List<int> intersectCategoryList = DressupFiliterParm.categoryIdList.Intersect(this.FilterCategoryList).ToList();
        Dictionary<int, bool> categorysToFilter = new Dictionary<int, bool>();
        foreach (int v in intersectCategoryList)
        {
            categorysToFilter.Add(v, true);
        }

        bool showOwned = DressupFiliterParm.showOwned;
        bool showNotOwn = DressupFiliterParm.showNotOwn;
        bool showUsed = DressupFiliterParm.showUsed;
        bool showNotUsed = DressupFiliterParm.showNotUsed;
        bool showQuestItem = DressupFiliterParm.showQuestItem;

        // FilterEnabled is true when any tag selection survives intersection or any show flag is
        // off. For example, with all five flags true and no tags selected, it is false.
        FilterEnabled = intersectTattooList.Count > 0 ||
            intersectColorDict.Count > 0 ||
            intersectFeatureDict.Count > 0 ||
            intersectBrandList.Count > 0 ||
            intersectCategoryList.Count > 0 ||
            !showOwned || !showNotOwn || !showQuestItem ||
            (!showUsed || !showNotUsed);

        // Work on a copy so defaultDressupObjects keeps the unfiltered set for the next call.
        List<IDressupObject> dressupObjToDisplayList = new List<IDressupObject>(defaultDressupObjects);
        List<IDressupObject> dressupObjNotInFilterList = new List<IDressupObject>();

        //  1, remove owned items
        if (!showOwned)
        {
            // Keeps only objects the user does not have. Pose, Expression and YouCustomization
            // objects that do not require purchase in dressup count as already owned here, and
            // outdated daily items are dropped too.
            dressupObjToDisplayList = (from x in dressupObjToDisplayList
                                       where ((x is Pose) || (x is Expression) || (x is YouCustomization)) ?
                                       x.RequiresPurchaseInDressup && !UserDataService.HasUserUnlockItem(x) && !UserDataService.IsOutDatedDailyTItem(x) :
                                       !UserDataService.HasUserUnlockItem(x) && !UserDataService.IsOutDatedDailyTItem(x)
                                       select x).ToList();
        }

        //  2, remove items not owned
        if (!showNotOwn)
        {
            // Mirror of step 1: keeps unlocked objects plus the free Pose, Expression and
            // YouCustomization objects that step 1 treats as owned.
            dressupObjToDisplayList = (from x in dressupObjToDisplayList
                                       where UserDataService.HasUserUnlockItem(x) || 
					((x is Pose ||x is Expression ||x is YouCustomization) && !(x.RequiresPurchaseInDressup))
                                       select x).ToList();
        }

        //  3, remove items in use
        if (!showUsed)
        {
            dressupObjToDisplayList = (from x in dressupObjToDisplayList
                                       where !(isSubmittedItem(x))
                                       select x).ToList();
        }

        //  4, remove items not in use
        if (!showNotUsed)
        {
            // With both showUsed and showNotUsed off, steps 3 and 4 together leave the list empty.
            dressupObjToDisplayList = (from x in dressupObjToDisplayList
                                       where isSubmittedItem(x)
                                       select x).ToList();
        }

        //  5, remove quest items
        if (!showQuestItem)
        {
            // The matches are materialized with ToList first, because removing from
            // dressupObjToDisplayList while a query over it is still being enumerated would throw.
            List<IDressupObject> toRemove = (from x in dressupObjToDisplayList
                                        where x.GetUnlockQuestId() > 0 && !UserDataService.HasUserUnlockItem(x)
                                        select x).ToList();

            foreach (IDressupObject o in toRemove)
                dressupObjToDisplayList.Remove(o);
        }

        foreach (IDressupObject obj in dressupObjToDisplayList)
        {
            // itemObj may be null (for example for poses or expressions without an Item). Every
            // tag test below checks it before reading tag or category ids.
            Item itemObj = UserDataService.GetItem(obj.GetItemId());

            // Despite their names, these flags are true when the object passes that test. A false
            // flag at the end puts the object on the removal list.
            bool itemNotInTheColor = false;
            bool itemNotInTheBrand = false;
            bool itemNotInTheCategory = false;
            
			// Outdated daily items the user has not unlocked are hidden when no filter is active
			// or when not-owned items are shown.
			if ((!FilterEnabled || showNotOwn) && UserDataService.IsOutDatedDailyTItem(obj) && !UserDataService.HasUserUnlockItem(obj))
            {
                dressupObjNotInFilterList.Add(obj);
            }

            // The category test applies only on the Brand, Contest and VipShop tabs, or when the
            // first CategoryList entry is selected. Elsewhere every object passes it.
            if (SelectedTab == DressupViewModel.DressupTabEnum.Brand || SelectedTab == DressupViewModel.DressupTabEnum.Contest || 
				SelectedTab == DressupTabEnum.VipShop || (CategoryList.Count > 0 && CategoryList.First().IsSelected))
            {
                //category tag filtering
                if (categorysToFilter.Count > 0)
                {
                    // Poses and expressions have no item category of their own, so they pass only
                    // when the fixed category id written here is among the selected categories.
                    if(obj.UnlockType == UnlockTypeEnum.Pose && categorysToFilter.ContainsKey(19)) // special treatment for poses
                    {
                        itemNotInTheCategory = true;
                    }
					else if(obj.UnlockType == UnlockTypeEnum.Expression && categorysToFilter.ContainsKey(74)) // special treatment for expressions
                    {
                        itemNotInTheCategory = true;
                    }
                    else if (itemObj != null && categorysToFilter.ContainsKey(itemObj.CategoryId))
                    {
                        itemNotInTheCategory = true;
                    }
                }
                else
                {
                    itemNotInTheCategory = true;
                }
            }
            else
            {
                itemNotInTheCategory = true;
            }

            // The brand test applies only on the Fashion and Category tabs, or when the first
            // CategoryList entry is selected.
            if (SelectedTab == DressupViewModel.DressupTabEnum.Fashion || SelectedTab == DressupViewModel.DressupTabEnum.Category 
				|| (CategoryList.Count > 0 && CategoryList.First().IsSelected))
            {
                //brand tag filtering
                if (brandssToFilter.Count > 0)
                {
                    // When any brand is selected, poses and expressions never pass, because their
                    // flag is left false.
                    if (obj.UnlockType != UnlockTypeEnum.Pose && obj.UnlockType != UnlockTypeEnum.Expression)
                    {
                        if (itemObj != null && brandssToFilter.ContainsKey(itemObj.BrandId))
                        {
                            itemNotInTheBrand = true;
                        }
                    }
                }
                else
                {
                    itemNotInTheBrand = true;
                }
            }
            else
            {
                itemNotInTheBrand = true;
            }

            //color tag filtering
            if (intersectColorDict.Count > 0)
            {
                // Any one of the three color tags matching is enough. As with brands, poses and
                // expressions fail whenever a color is selected.
                if (obj.UnlockType != UnlockTypeEnum.Pose && obj.UnlockType != UnlockTypeEnum.Expression)
                {
                    if (itemObj != null && (intersectColorDict.ContainsKey(itemObj.ColorTagId1) || intersectColorDict.ContainsKey(itemObj.ColorTagId2) ||
                        intersectColorDict.ContainsKey(itemObj.ColorTagId3)))
                    {
                        itemNotInTheColor = true;
                    }
                }
            }
            else
            {
                itemNotInTheColor = true;
            }

            //feature tag filtering
            bool itemNotInTheFeature = false;
            if (intersectFeatureDict.Count > 0)
            {
                if (obj.UnlockType != UnlockTypeEnum.Pose && obj.UnlockType != UnlockTypeEnum.Expression)
                {
                    // Any one of the six feature tags matching a selected feature lets the object
                    // pass.
                    if (itemObj != null && (intersectFeatureDict.ContainsKey(itemObj.FeatureTagId1) || intersectFeatureDict.ContainsKey(itemObj.FeatureTagId2) ||
                        intersectFeatureDict.ContainsKey(itemObj.FeatureTagId3) || intersectFeatureDict.ContainsKey(itemObj.FeatureTagId4) ||
                        intersectFeatureDict.ContainsKey(itemObj.FeatureTagId5) || intersectFeatureDict.ContainsKey(itemObj.FeatureTagId6)))
                    {
                        itemNotInTheFeature = true;
                    }
                }
            }
            else
            {
                itemNotInTheFeature = true;
            }
			
			bool badCategory = false;
			Category evalCategory = null;
			// The category used is chosen by precedence: the fixed ids for poses and expressions,
			// then overridden by the Item's own category whenever an Item exists.
			if (obj.UnlockType == UnlockTypeEnum.Pose)
			{
				evalCategory = UserDataService.GetCategory(19);
			}
			if (obj.UnlockType == UnlockTypeEnum.Expression)
			{
				evalCategory = UserDataService.GetCategory(74);
			}
			if (itemObj != null)
			{
				evalCategory = UserDataService.GetCategory(itemObj.CategoryId);
			}
			// Objects whose category is neither OnlyForYou nor CanDressup are always removed,
			// whatever the other filters say. A missing category leaves the object in place.
			if(evalCategory != null && evalCategory.OnlyForYou == false && evalCategory.CanDressup == false)
			{
				badCategory = true;
			}
			
			//add items to filtered removal list
            if (!itemNotInTheColor
                || !itemNotInTheBrand
                || !itemNotInTheFeature
                || !itemNotInTheCategory
				|| badCategory
                )
            {
                dressupObjNotInFilterList.Add(obj);
            }
			
			bool favTabPressed = false;
			// The tattoo test is active only while the tab whose Index is 47 is selected. This
			// scan repeats for every object.
			foreach(var tab in CategoryList)
			{
				if (tab.Index == 47 && tab.IsSelected)
				{
					favTabPressed = true;
				}
			}
			
			// Only YouCustomization objects are tested, and only when some selected tattoo label
			// survived intersection. Their TattooUILabel must be one of those labels.
			if(favTabPressed && obj is YouCustomization && intersectTattooList.Count > 0)
			{
				if(!intersectTattooList.Contains(((YouCustomization)obj).TattooUILabel))
				{
					dressupObjNotInFilterList.Add(obj);
				}
			}
        }
		
		//check dressup name filter.
		if( DressupFiliterParm.IsFilteringName && !String.IsNullOrEmpty(DressupFiliterParm.FilteringName) )
		{
			foreach (IDressupObject obj in dressupObjToDisplayList)
			{
				// Names are matched against SortId for non-products and against ProductId for
				// products.
				int itemID =  ( !obj.IsProduct() ) ? obj.SortId : obj.GetProductId();
				
				int filteringNumber = 0;
				
				// The comma form is checked first, so an input such as "1-3,5" is treated as a
				// list. There, "1-3" fails to parse and is ignored, leaving only 5.
				if(DressupFiliterParm.FilteringName.Contains(","))
				{
					string[] filteringNumbers =  DressupFiliterParm.FilteringName.Split( new char[]{','}); // for example: 623,662,701
					bool isFiltered = true;
					
					// Unparseable list entries are skipped. If no entry parses, every object is
					// removed.
					for( int i = 0; i < filteringNumbers.Length; i++ )
					{
						if( int.TryParse(filteringNumbers[i], out filteringNumber) )
						{
							if( itemID == filteringNumber )
							{
								isFiltered = false;
							}
						}
					}
					
					if( isFiltered )
					{
						dressupObjNotInFilterList.Add(obj);
					}
					
				}
				else if(DressupFiliterParm.FilteringName.Contains("-"))
				{
					string[] filteringNumbers =  DressupFiliterParm.FilteringName.Split( new char[]{'-'}); // for example: 623 - 662
					int fromNumber = 0;
					int toNumber = 0;
					
					// "623 - 662" parses because int.TryParse accepts surrounding spaces, and it
					// keeps ids 623 to 662 inclusive. If either side fails to parse, nothing is
					// removed. If from is greater than to, the loop never runs and every object is
					// removed.
					if( filteringNumbers.Length >= 2 && int.TryParse(filteringNumbers[0], out fromNumber) && int.TryParse(filteringNumbers[1], out toNumber) )
					{
						bool isFiltered = true;
						for( int i = fromNumber; i <= toNumber; i++ )
						{
							if(	itemID == i )
							{
								isFiltered = false;
							}
						}
						
						if( isFiltered )
						{
							dressupObjNotInFilterList.Add(obj);
						}
					}

				}
				else if( !int.TryParse( DressupFiliterParm.FilteringName, out filteringNumber) )
				{
					// Text that is not a number is matched as a case-insensitive substring of the
					// object's name.
					if( !obj.GetName().ToLower().Contains(DressupFiliterParm.FilteringName.ToLower()) )
						dressupObjNotInFilterList.Add(obj);
					
				}
				else if( itemID != filteringNumber )
				{
					// A single number must equal the object's id exactly.
					dressupObjNotInFilterList.Add(obj);
				}
			}
	
		}
		
		// The removal list can hold the same object more than once. A repeated List.Remove of an
		// object already gone just returns false.
		foreach (IDressupObject obj in dressupObjNotInFilterList)
		{
			dressupObjToDisplayList.Remove(obj);
		}
		
		
		
		// SortAssetList stores its result in _dressupObjects, which must be set before
		// SetAssetList and ReInitAllItems run.
		SortAssetList(dressupObjToDisplayList, this.AssetSortOrder);
        SetAssetList();
		ReInitAllItems(); 
		
		_refreshMiscUI();
		
    }
	
  	public ICommand SortAssetsCommand
  	{
    	get
    	{
      		// The command is created on first access and cached in _sortAssetsCommand, so every
      		// binding shares one instance.
      		return _sortAssetsCommand ?? (_sortAssetsCommand = new MvxCommand<AssetSortOrder>(_sortAssetsAndRefresh));
    	}
  	}
	
	/// <summary>
	/// The sort is applied to _dressupObjects, the currently filtered and sorted list, so the
	/// active filter survives a change of order.
	/// </summary>
	public void _sortAssetsAndRefresh(AssetSortOrder assetSortingOrder)
	{
		if (SelectedTab == DressupTabEnum.VipShop)
		{
			// On the VipShop tab, the two level orders are swapped for their VIP-level
			// counterparts. AssetSortOrder therefore stores the swapped value.
			if (assetSortingOrder == AssetSortOrder.LevelAscending) assetSortingOrder = global::AssetSortOrder.VipLevelAscending;
			else if (assetSortingOrder == AssetSortOrder.LevelDescending) assetSortingOrder = global::AssetSortOrder.VipLevelDescending;
		}
		
      	//temp storing new sorting order
      	AssetSortOrder = assetSortingOrder; 
      	//sort full asset list
     	SortAssetList(_dressupObjects, AssetSortOrder);
      	//update viewable and non-viewable assets
      	SetAssetList();
      	//set/replace assets in items for dressup view
      	ReInitAllItems();
    }
	
	private void SortAssetList(IList<IDressupObject> assets, AssetSortOrder assetSortOrder)
    {
     	// The sorted array replaces _dressupObjects even when assets is a different list, such as
     	// the filtered list passed by Filter.
     	_dressupObjects = _sortAssetList(assets, assetSortOrder);
  	}
		
	/// <summary>
	/// The objects are split into buckets first and then ordered per bucket. An object that lands
	/// in no bucket is left out of the result.
	/// </summary>
	private IList<IDressupObject> _sortAssetList(IList<IDressupObject> assets, AssetSortOrder assetSortOrder)
    {
        var viewableAssets = new List<IDressupObject>();
      	var nonViewableAssets = new List<IDressupObject>();
		var mysteryAssets = new List<IDressupObject>();
		List<IDressupObject> svs = new List<IDressupObject>();
		List<IDressupObject> avs = new List<IDressupObject>();

		// For LevelDescending, objects at or below the user's level go to svs and higher ones go
		// to avs. Owned objects always get a bucket. Unowned mystery reward or content items go to
		// mysteryAssets. Other unowned objects are kept only if visible or part of an available
		// quest event.
		if (assetSortOrder == global::AssetSortOrder.LevelDescending)
      	{
        	foreach (var dressupObject in assets)
        	{
          		bool isOwned = UserDataService.HasUserUnlockItem(dressupObject);
          		bool canProgress = dressupObject.GetUnlockLevel() <= UserDataService.UserData.UserLevel;
          		bool isvisible = !dressupObject.IsHidden;
				bool isPartofquest =  GameController.Instance.QuestService.IsQuestEventAvaliable(dressupObject.GetQuestEventId());
				
          		if(canProgress){if (isOwned){svs.Add(dressupObject);}
          		else{bool isMishPt = GameController.Instance.MysteryService.IsMysteryRewardOrContentItem(UnlockTypeEnum.Item, dressupObject.GetItemId());
          			if (isMishPt){mysteryAssets.Add(dressupObject);} 
          			else if (isvisible || isPartofquest)
          			{svs.Add(dressupObject);}}}
          
          		else if (dressupObject.GetUnlockLevel() > UserDataService.UserData.UserLevel)
          		{if (isOwned){avs.Add(dressupObject);}else{bool isMishPt = GameController.Instance.MysteryService.IsMysteryRewardOrContentItem(UnlockTypeEnum.Item, dressupObject.GetItemId());
          		if (isMishPt){mysteryAssets.Add(dressupObject);} else if (isvisible || isPartofquest){avs.Add(dressupObject);}}}
        	}
      	}
      	else
      	{
        	foreach (var dressupObject in assets)
        	{
          		bool isOwned = UserDataService.HasUserUnlockItem(dressupObject);
          		bool isMish = GameController.Instance.MysteryService.IsMysteryRewardOrContentItem(UnlockTypeEnum.Item, dressupObject.GetItemId());
          		bool isPartofquest = GameController.Instance.QuestService.IsQuestEventAvaliable(dressupObject.GetQuestEventId());
          		// An object is viewable if it is owned, or if it is within the user's level,
          		// visible or in an available quest event, and either has no unlock quest or is
          		// owned. For example, at user level 10, an unowned, visible level-5 object with no
          		// unlock quest is viewable.
          		if (dressupObject.GetUnlockLevel() <= UserDataService.UserData.UserLevel && ((!(dressupObject.IsHidden)||(isPartofquest)) && (dressupObject.GetUnlockQuestId() <= 0 ? true : isOwned)) || (isOwned || (isOwned && isMish)))
         		{viewableAssets.Add(dressupObject);continue;}
          		
          		// Unowned objects that are above the user's level and visible, or that have an
          		// unlock quest, or that are mystery items, become not-yet-available. The mystery
          		// ones go to their own bucket. A hidden, unowned, in-level object outside any
          		// quest event matches neither test and is dropped.
          		if (dressupObject.GetUnlockLevel() > UserDataService.UserData.UserLevel && ((!(dressupObject.IsHidden)||(isPartofquest))&&(!isOwned))
          		    || (!isOwned && dressupObject.GetUnlockQuestId() > 0 || (!isOwned && isMish)))
          		{if (isMish){mysteryAssets.Add(dressupObject);} else {nonViewableAssets.Add(dressupObject);}}
        	}
      	}
		
        nonViewableAssets = nonViewableAssets.OrderBy(x => x.GetUnlockLevel()).ThenBy(y => y.SortId).ToList();
      	mysteryAssets = mysteryAssets.OrderBy(x => x.GetUnlockLevel()).ThenBy(y => y.SortId).ToList();
		
      	// nonAvailableAssets merges the not-yet-available and mystery buckets by unlock level and
      	// then SortId. The cost, recent and VIP-descending orders append it.
      	var nonAvailableAssets = nonViewableAssets.Concat(mysteryAssets).OrderBy(x => x.GetUnlockLevel()).ThenBy(y => y.SortId).ToList();
       	IEnumerable<IDressupObject> ContentRole = viewableAssets.Concat(nonViewableAssets);

	  	switch (assetSortOrder)
	  	{
			case AssetSortOrder.LevelAscending:
				// Objects within the user's level come first, then by unlock level. Owned objects
				// come first, because descending order on a bool puts true first. Objects without
				// an unlock quest come before quest objects, then by IsMysteryItem and item id.
				// Mystery assets are appended last.
				ContentRole = ContentRole
						.OrderBy(x => x.GetUnlockLevel() <= UserDataService.UserData.UserLevel ? 0 : 1).ThenBy(x => x.GetUnlockLevel())
		        		.ThenByDescending(x => UserDataService.HasUserUnlockItem(x)).ThenBy(x => x.GetUnlockQuestId() <= 0 ? 0 : 1).ThenBy(x => IsMysteryItem(x.GetItemId()))
		        		.ThenBy(x => x.GetItemId())
		        		.Concat(mysteryAssets)
		        		;
		
		        	break;
				
			case AssetSortOrder.LevelDescending: 					
		        {var vma = svs.OrderByDescending(x => x.GetUnlockLevel()).ThenByDescending(x => UserDataService.HasUserUnlockItem(x))
				.ThenBy(x => x.GetUnlockQuestId() <= 0 ? 0 : 1).ThenBy(x => IsMysteryItem(x.GetItemId())).ThenBy(x =>x.GetItemId());var sss2 = avs.OrderBy(x => x.GetUnlockLevel()).ThenByDescending(x => UserDataService.HasUserUnlockItem(x))
		        		.ThenBy(x => x.GetUnlockQuestId() <= 0 ? 0 : 1).ThenBy(x => IsMysteryItem(x.GetItemId())).ThenBy(x => x.GetItemId()); ContentRole = vma.Concat(sss2);ContentRole = ContentRole.Concat(mysteryAssets);}
		        break;

	    	case AssetSortOrder.CostDescending:					
		    	// OrderBy on the owned flag puts unowned objects (false) first. They are then
		    	// ordered by _sortByPriceValue, highest first here, with the item id breaking
		    	// ties.
		    	ContentRole = viewableAssets.OrderBy(x => UserDataService.HasUserUnlockItem(x)).ThenByDescending(x => _sortByPriceValue(x))
					.ThenByDescending(x => x.GetItemId()).Concat(nonAvailableAssets);
		    	break;

	    	case AssetSortOrder.CostAscending:					
				ContentRole = viewableAssets.OrderBy(x => UserDataService.HasUserUnlockItem(x)).ThenBy(x => _sortByPriceValue(x)).ThenBy(x => x.GetItemId())
		        		.Concat(nonAvailableAssets);
		    	break;

	    	case AssetSortOrder.RecentDescending:					
				// Owned objects come first, the most recently dressed first. Objects with no
				// unlock record get DateTime.MinValue and so fall behind all dated ones.
				ContentRole = viewableAssets.OrderBy(x => !UserDataService.HasUserUnlockItem(x)).ThenByDescending(x => (UserDataService.getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(x.UnlockType), 
		        		x.UnlockId) != null) ? UserDataService.getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(x.UnlockType), 
		        				x.UnlockId).DressupLastUpdateGameTime : DateTime.MinValue).ThenBy(x => x.GetUnlockLevel()).ThenByDescending(x => x.GetItemId())
		        		.Concat(nonAvailableAssets);
		    	break;
	   			
	   			case AssetSortOrder.VipLevelAscending:
		        // This order returns the viewable assets only, ordered unowned first and then by
		        // minimum VIP level, unlock level and item id.
		        ContentRole = viewableAssets.OrderBy(x => UserDataService.HasUserUnlockItem(x)).ThenBy(x => x.GetMinVipLevel()).ThenBy(x => x.GetUnlockLevel())
		        		.ThenBy(x => x.GetItemId());
		        break;
					
				case AssetSortOrder.VipLevelDescending:
		        ContentRole = viewableAssets.OrderBy(x => UserDataService.HasUserUnlockItem(x)).ThenByDescending(x => x.GetMinVipLevel()).ThenByDescending(x => x.GetUnlockLevel())
		        		.ThenBy(x => x.GetItemId());
				ContentRole = ContentRole.Concat(nonAvailableAssets.OrderByDescending(x => x.GetMinVipLevel()).ThenByDescending(x => x.GetUnlockLevel()).ThenBy(x => x.GetItemId()));
		        break;
			}
      // ToArray runs the deferred LINQ chain here, so all UserDataService and service lookups
      // happen during this call.
      return ContentRole.ToArray();
    }
	
	/// <summary>
	/// Yields one comparable cost per object. A positive gem price is scaled by 75; otherwise the
	/// coin-style price is used. Null objects and unhandled types give 0.
	/// </summary>
	private int _sortByPriceValue(IDressupObject dressupObject)
	{
      	int priceValue = 0;
      	int totalPriceValue = 0;

      	if (dressupObject != null)
      	{
      		if (dressupObject is Product)
	        {
	          var product = dressupObject as Product;

	          // Products the user has already designed are priced by their order costs; undesigned
	          // ones by their design costs.
	          if (UserDataService.HasUserDesignedProduct(product.ProductId))
	          {
	            priceValue = product.GemOrderCost;
	            totalPriceValue = product.OrderCost;
	          }
	          else
	          {
	            priceValue = product.GemDesignCost;
	            totalPriceValue = product.DesignCost;
	          }
	        }
	        else if (dressupObject is YouCustomization)
	        {
	          var youCustomization = dressupObject as YouCustomization;

	          priceValue = youCustomization.GemCost;
	          totalPriceValue = youCustomization.CoinCost;
	        }
	        else if (dressupObject is Pose)
	        {
	          var pose = dressupObject as Pose;

	          priceValue = pose.GemCost;
	          totalPriceValue = pose.CoinCost;
	        }
	        else if (dressupObject is ContestRewardItem)
	        {
	          var contestRewardItem = dressupObject as ContestRewardItem;

	          bool isGemCost = false;
	          // Only the returned cost is used, whether or not isGemCost is set. Because
	          // totalPriceValue is 0, a non-positive cost sorts as 0.
	          int itemCost = UserDataService.GetUnlockItemCost(contestRewardItem, out isGemCost);
	          priceValue = itemCost;
	          totalPriceValue = 0;
	        }
		}
      // For example, a GemCost of 4 gives 300, while a GemCost of 0 with a CoinCost of 500 gives
      // 500.
      return priceValue <= 0 ? totalPriceValue : priceValue * 75;
    }

}
